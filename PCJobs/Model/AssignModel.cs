/*
 * Assignment payloads plus fixed maps from numeric folder codes to folder names.
 * AssignSubscribeModel extends AssignRdModel with a retoucher id, and the two static maps are
 * keyed by the integer values of DownloadFloderPathEnum and UploadFloderPathEnum.
 */
using PCJobs.Enum;
using System.Collections.Generic;

namespace PCJobs.Model
{
    public class AssignRdModel
    {
        public string OrderNum { get; set; }

        public ProcedureValueEnum ProcSatus { get; set; }

        public List<string> ImagePath { get; set; }

        public string CustomerName { get; set; }
    }

    /// <summary>
    /// 下发处理
    /// </summary>
    public class AssignSubscribeModel : AssignRdModel
    {
        public string RetoucherID { get; set; }
    }

    /// <summary>
    /// 下载文件映射
    /// </summary>
    public class DownloadFloderPath
    {
        /// <summary>
        /// Each get builds a new Dictionary, so a caller's changes are not kept and every read
        /// allocates again; a missing key throws on indexer access.
        /// </summary>
        public static Dictionary<int, string> dnpairs
        {
            get
            {
                return new Dictionary<int, string>() {
                { 10,"原图"},
                { 40,"初修图"},
                { 50,"精修图"},
                { 70,"套版设计" }
            };
            }
        }
    }
    /// <summary>
    /// 上传文件映射
    /// </summary>
    public class UploadFloderPath
    {
        //上传映射
        public static Dictionary<int, string> uppairs
        {
            // Keys 10, 40, 50 and 70, of which only 10 and 40 have UploadFloderPathEnum members.
            get
            {
                return new Dictionary<int, string>() {
                { 10,"转档上传"},
                { 40,"精修上传"},
                { 50,"改片上传"},
                { 70,"套版设计" }
            };
            }
        }           
    }
    /// <summary>
    /// 获取工作室分配任务信息
    /// </summary>
    public class GetWorkOfficeOrderInfoModel
    {
        public string order_num { get; set; }
        public ProcedureValueEnum procedure_value { get; set; }
        public string retoucher_id { get; set; }
        public string customer_name { get; set; }
    }
}
