namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    /// <summary>
    /// Paging defaults ask for the largest allowed page, so most lists need only one call.
    /// </summary>
    public class getFileByListNoReq
    {
        /// <summary>
        /// Required 文件列表编号 文件列表编号
        /// </summary>
        public string fileListNo { get; set; }
        /// <summary>
        /// Optional 文件类型 0-非法 1-文档 2-图片 3-视频 4-其他 5-全部
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// Optional 当前页 最大页数不超过20
        /// </summary>
        public int pageNo { get; set; } = 1;
        /// <summary>
        /// Optional 每页大小 最大每页大小不超过1000
        /// </summary>
        public int pageSize { get; set; } = 1000;
    }
}
