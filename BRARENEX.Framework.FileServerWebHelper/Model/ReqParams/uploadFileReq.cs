namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    /// <summary>
    /// Sending fileId updates that file; leaving it null adds a new one.
    /// </summary>
    public class uploadFileReq
    {
        /// <summary>
        /// Required  文件md5值
        /// </summary>
        public string md5 { get; set; }
        /// <summary>
        /// Required 文件名称
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// Required 文件类型 0-未定义  1-文档 2-图片 3-视频 4-其他
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// Optional  文件状态 1-新文件 11-待审核
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// Required 文件大小 字节为单位
        /// </summary>
        public int size { get; set; }
        /// <summary>
        /// Optional 文件关联业务号 文件创建后，建立和文件的关联关系。
        /// </summary>
        public string fileListNo { get; set; }

        /// <summary>
        /// Optional 文件创建者标识，调用方调用端标识
        /// </summary>
        public string creater { get; set; }
        /// <summary>
        /// Optional 是否发送消息 0-不发送 1-发送 发送消息需要略消耗时间，如果调用方不关心一些状态的变更可传0
        /// </summary>
        public int sendMsg { get; set; }
        /// <summary>
        /// Optional 是否生成缩略图 0-不生成 1-生成，仅type = 2 的时候有效
        /// </summary>
        public int thumbnail { get; set; }
        /// <summary>
        /// Optional 是否转换格式 0-不转换 1-转换
        /// </summary>
        public int convertFormat { get; set; }
        /// <summary>
        /// Optional 文件ID 用于更新，否则新增
        /// </summary>
        public long? fileId { get; set; } = null;
        /// <summary>
        /// Optional 主文件ID
        /// </summary>
        public long? mainFileId { get; set; } = null;
        /// <summary> 
        /// Optional 扩展参数 json对象  在回调中接收并原样返回
        /// </summary>
        public string ext { get; set; }
    }
}
