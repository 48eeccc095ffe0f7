/*
 * Request body holding only the long ID of one file.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    public class getFileByIdReq
    {
        /// <summary>
        /// required 文件ID
        /// </summary>
        public long fileId { get; set; }
    }
}
