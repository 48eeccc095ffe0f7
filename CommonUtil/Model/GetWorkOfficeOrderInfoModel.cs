/*
 * Holds one order's number, ProcedureValueEnum stage, retoucher id and customer name, with
 * snake_case property names.
 */
using CommonUtil.Enum;

namespace CommonUtil.Model
{
  public class GetWorkOfficeOrderInfoModel
  {
    public string order_num { get; set; }
    public ProcedureValueEnum procedure_value { get; set; }
    public string retoucher_id { get; set; }
    public string customer_name { get; set; }
  }
}
