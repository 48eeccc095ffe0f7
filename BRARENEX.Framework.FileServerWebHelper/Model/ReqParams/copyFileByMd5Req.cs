namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    /// <summary>
    /// MD5 and size together pick out the stored file to copy, so a wrong size will not match.
    /// </summary>
    public class copyFileByMd5Req
    {
        /// <summary>
        /// Required md5值
        /// </summary>
        public string md5 { get; set; }
        /// <summary>
        /// Required 文件大小
        /// </summary>
        public int size { get; set; }
        /// <summary>
        /// Required 文件名
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// Required 文件类型 0-非法 1-文档 2-图片 3-视频 4-其他 5-全部
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// Optional 文件状态 0-文件不存在 1-新文件 2-处理中 3-处理失败 4-转存OSS失败 5-待加壳（安全文档） 10-可使用 11-待审核 12-审核中 13-审核不通过 20-已删除
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// 文件关联业务标识
        /// </summary>
        public string fileListNo { get; set; }
        /// <summary>
        /// 创建者 调用端标识
        /// </summary>
        public string creater { get; set; }
        /// <summary>
        /// 是否发送消息 0-不发送 1-发送
        /// </summary>
        public int sendMsg { get; set; }
    }
}
