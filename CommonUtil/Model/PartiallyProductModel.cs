/*
 * Data carriers for an order's stage, state, images and download flag. PartiallySubscribeModel
 * inherits all of PartiallyProductModel and adds OrderNum. OrderImageInfo describes one entry of
 * the orderImages list.
 */
using System.Collections.Generic;
using CommonUtil.Enum;

namespace CommonUtil.Model
{
  public class PartiallyProductModel
  {
    public ProcedureValueEnum ProcedureSatus { get; set; }
    public List<string> ImagePath { get; set; }
    public string retoucher_id { get; set; }
    /// <summary>
    /// Nullable, so null stays distinct from every int value.
    /// </summary>
    public int? is_download { get; set; }
    public OrderStateEnum order_state { get; set; }
    public string customer_name { get; set; }
    public List<OrderImageInfo> orderImages { get; set; }
  }

  public class OrderImageInfo
  {
    public string origin_order_no { get; set; }
    public int file_id { get; set; }
    public string file_name { get; set; }
    public string original_file_name { get; set; }
    public int image_type { get; set; }
  }

  public class PartiallySubscribeModel : PartiallyProductModel
  {
    public string OrderNum { get; set; }
  }
}
