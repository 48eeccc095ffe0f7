namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    /// <summary>
    /// Finds a file by where it is stored instead of by its ID.
    /// </summary>
    public class getFileByKeyReq
    {
        /// <summary>
        /// Required 存储空间
        /// </summary>
        public string bucket { get; set; }
        /// <summary>
        /// Required 对象标识
        /// </summary>
        public string ossKey { get; set; }
    }
}
