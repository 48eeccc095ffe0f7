/*
 * Request body holding a single long file ID for a thumbnail lookup.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    public class getThumbnailByIdReq
    {
        /// <summary>
        /// Required 文件ID
        /// </summary>
        public long fileId { get; set; }
    }
}
