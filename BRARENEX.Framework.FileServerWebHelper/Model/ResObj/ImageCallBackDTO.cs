namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    public class ImageCallBackDTO
    {
        /// <summary>
        /// 文件标识（文件ID）
        /// </summary>
        public string BizNo { get; set; }
        /// <summary>
        /// Carries the list number the file belongs to, next to the file ID in BizNo.
        /// </summary>
        public string FileListNo { get; set; }
        /// <summary>
        /// 文件状态 0-文件不存在 1-新文件 2-处理中 3-处理失败 4-转存OSS失败 5-待加壳（安全文档） 10-可使用 11-待审核 12-审核中 13-审核不通过 20-已删除
        /// </summary>
        public int State { get; set; }
        /// <summary>
        /// OptType:操作类型  0-同步状态 1-状态变更
        /// </summary>
        public int OptType { get; set; }
        /// <summary>
        /// Uses the same type codes as the request classes: 1 document, 2 image, 3 video, 4 other.
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// Holds the ext value sent in the state request, handed back as received.
        /// </summary>
        public object Ext { get; set; }

        /// <summary>
        /// Can hold several files for a list-based callback; may be null or empty.
        /// </summary>
        public ImageFileDTO[] FileList { get; set; }
    }
}
