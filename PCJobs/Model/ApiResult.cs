namespace PCJobs.Model
{
    /// <summary>
    /// Generic API response wrapper. Only code 0 means success, and data should be trusted only
    /// then.
    /// </summary>
    public class ApiResult<T>
    {
        /// <summary>
        /// 返回码
        /// </summary>
        /// <remarks>
        /// 返回码对返回数据有影响
        ///  - 0 : 访问成功
        ///  - 非 0 : 访问失败
        /// </remarks>
        public int code { get; set; } = 0;

        /// <summary>
        /// 错误消息
        /// </summary>
        public string msg { get; set; }

        /// <summary>
        /// 响应数据
        /// </summary>
        public T data { get; set; }
    }
}
