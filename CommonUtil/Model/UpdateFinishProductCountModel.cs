/*
 * Pairs an order number with int procedure value and finish count.
 */
namespace CommonUtil.Model
{
  public class UpdateFinishProductCountModel
  {
    public string order_num { get; set; }
    public int procedure_value { get; set; }
    public int finish_product_count { get; set; }
  }
}
