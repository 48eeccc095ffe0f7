/*
 * Request body holding a single long file ID for an EXIF lookup.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    public class getFileExifByIdReq
    {
        /// <summary>
        /// Required 文件ID
        /// </summary>
        public long fileId { get; set; }
    }
}
