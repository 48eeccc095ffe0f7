namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    /// <summary>
    /// Type 5 covers all files in the list; 0 means invalid.
    /// </summary>
    public class synchStateByListNoReq
    {
        /// <summary>
        /// Required 文件列表编号
        /// </summary>
        public string fileListNo { get; set; }
        /// <summary>
        /// Optional 文件类型 0-非法 1-文档 2-图片 3-视频 4-其他 5-全部
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// Optional 扩展参数，JSON对象 （回调对象中透出）
        /// </summary>
        public object ext { get; set; }
    }
}
