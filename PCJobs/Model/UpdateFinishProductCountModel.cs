namespace PCJobs.Model
{
    /// <summary>
    /// 更新完成张数
    /// </summary>
    public class UpdateFinishProductCountModel
    {
        /// <summary>
        /// Ori订单编号
        /// </summary>
        public string order_num { get; set; }
        /// <summary>
        /// 任务类型
        /// </summary>
        public int procedure_value { get; set; }
        /// <summary>
        /// 完成张数
        /// </summary>
        public int finish_product_count { get; set; }
    }
}
