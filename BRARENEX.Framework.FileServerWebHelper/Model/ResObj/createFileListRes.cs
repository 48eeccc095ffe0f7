namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
   /// <summary>
   /// fileListNo is the handle passed to later list queries and the link step.
   /// </summary>
   public class createFileListRes
    {
        /// <summary>
        /// 文件列表编号
        /// </summary>
        public string fileListNo { get; set; }

        /// <summary>
        /// 上传时间
        /// </summary>
        public string createTime { get; set; }
    }
}
