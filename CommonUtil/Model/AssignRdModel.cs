/*
 * Data carriers for an order's number, ProcedureValueEnum stage, image paths and customer name;
 * AssignSubscribeModel inherits these and adds RetoucherID.
 */
using System.Collections.Generic;
using CommonUtil.Enum;

namespace CommonUtil.Model
{
  public class AssignRdModel
  {
    public string OrderNum { get; set; }
    public ProcedureValueEnum ProcSatus { get; set; }
    public List<string> ImagePath { get; set; }
    public string CustomerName { get; set; }
  }

  public class AssignSubscribeModel : AssignRdModel
  {
    public string RetoucherID { get; set; }
  }
}
