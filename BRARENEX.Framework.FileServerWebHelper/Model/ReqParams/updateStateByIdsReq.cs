namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    /// <summary>
    /// sendMsg only has an effect when a callback URL is set.
    /// </summary>
    public class updateStateByIdsReq
    {
        /// <summary>
        /// Required 文件ID
        /// </summary>
        public long fileId { get; set; }
        /// <summary>
        /// Required 文件状态 0-文件不存在 1-新文件 2-处理中 3-处理失败 4-转存OSS失败 5-待加壳（安全文档） 10-可使用 11-待审核 12-审核中 13-审核不通过 20-已删除
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// 是否发送消息 0-不发送 1-发送（回调URL存在）
        /// </summary>
        public int sendMsg { get; set; }
        /// <summary>
        /// 扩展参数 JSON对象（回调对象中透出）
        /// </summary>
        public object ext { get; set; }
    }
}
