namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
   /// <summary>
   /// Reply of the check route, used to decide whether bytes must be sent at all.
   /// </summary>
   public class checkFileRes
    {
        /// <summary>
        /// 秒传结果码 0-上传成功  1-断点续传  2-拷贝上传
        /// </summary>
        public int resultCode { get; set; }

        /// <summary>
        /// 附件ID
        /// </summary>
        public long fileId { get; set; }

        /// <summary>
        /// 附件访问地址
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 分片上传列表
        /// </summary>
        public object chunkList { get; set; }
    }
}
