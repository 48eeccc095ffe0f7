namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    /// <summary>
    /// Changes the state of every file in the list whose type matches.
    /// </summary>
    public class updateStateByListNo
    {
        /// <summary>
        /// Required 文件列表编号
        /// </summary>
        public string fileListNo { get; set; }
        /// <summary>
        /// Required 文件状态 0-文件不存在 1-新文件 2-处理中 3-处理失败 4-转存OSS失败 5-待加壳（安全文档） 10-可使用 11-待审核 12-审核中 13-审核不通过 20-已删除
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// Optional 文件类型 1-文档 2-图片 3-视频 4-其他 5-全部
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// Optional 是否发送消息 0-不发送 1-发送（回调URL存在）
        /// </summary>
        public int sendMsg { get; set; }
        /// <summary>
        /// Optional 扩展参数 JSON对象（回调对象中透出）
        /// </summary>
        public object ext { get; set; }
    }
}
