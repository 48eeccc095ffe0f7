/*
 * Partial-completion payload: procedure step, image paths, retoucher, download flag, order state
 * and per-image records; PartiallySubscribeModel adds the order number.
 */
using PCJobs.Enum;
using System.Collections.Generic;

namespace PCJobs.Model
{
    /// <summary>
    /// 部分完成和订阅消息率
    /// </summary>
    public class PartiallyProductModel
    {
        public ProcedureValueEnum ProcedureSatus { get; set; }

        public List<string> ImagePath { get; set; }
        /// <summary>
        /// 修图编号
        /// </summary>
        public string retoucher_id { get; set; }
        public int? is_download { get; set; }
        /// <summary>
        /// 任务状态
        /// </summary>
        public OrderStateEnum order_state { get; set; }
        public List<OrderImageInfo> orderImages { get; set; }
    }

    /// <summary>
    /// Inherits every PartiallyProductModel field, so it serializes them alongside OrderNum.
    /// </summary>
    public class PartiallySubscribeModel: PartiallyProductModel
    {
        public string OrderNum { get; set; }
    }
}
