namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    /// <summary>
    /// Asks for the current state to be sent again to the callback, without changing it.
    /// </summary>
    public class synchStateByIdsReq
    {
        /// <summary>
        /// Required 文件ID
        /// </summary>
        public long fileId { get; set; }
        /// <summary>
        /// 扩展参数，JSON对象 （回调对象中透出）
        /// </summary>
        public object ext { get; set; }
    }
}
