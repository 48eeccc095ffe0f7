/*
 * Request body holding the caller's access key when asking for a token.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    public class getTokenReq
    {
        /// <summary>
        /// 调用端标识
        /// </summary>
        public string accessKey { get; set; }
    }
}
