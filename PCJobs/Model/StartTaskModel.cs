using PCJobs.Enum;
using System.Collections.Generic;

namespace PCJobs.Model
{
    /// <summary>
    /// 拆分任务创建接受Model
    /// </summary>
    public class BeginInfoModel
    {
        /// <summary>
        /// ori订单编号
        /// </summary>
        public string order_num { get; set; }
        /// <summary>
        /// 任务类型
        /// </summary>
        public ProcedureValueEnum procedure_value { get; set; }
        /// <summary>
        /// 修图师
        /// </summary>
        public string retoucher_id { get; set; }
        /// <summary>
        /// 是否自动挑片，默认0，不使用自动挑片
        /// </summary>
        public int is_automatic { get; set; }
        /// <summary>
        /// 任务状态
        /// </summary>
        public int order_state { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string customer_name { get; set; }
        /// <summary>
        /// 0-调色处理 1. 修饰无残缺处理 2. 修饰有残缺处理 3. 无需处理
        /// </summary>
        public int repair_type { get; set; }
        /// <summary>
        /// 原片信息
        /// </summary>
        public List<OriginImageInfo> originImages { get; set; }

        /// <summary>
        /// 转档结果回调状态
        /// </summary>
        public List<PlateToFineImageInfo> plateToFineImages { get; set; }
    }
    /// <summary>
    /// An original image to download. file_path is the download path, and file_ext is what the
    /// comment there calls the file type.
    /// </summary>
    public class OriginImageInfo
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        public long file_id { get; set; }
        /// <summary>
        /// 文件名称
        /// </summary>
        public string file_name { get; set; }
        /// <summary>
        /// 文件原名称
        /// </summary>
        public string original_file_name { get; set; }
        /// <summary>
        /// 下载文件路径
        /// </summary>
        public string file_path { get; set; }
        /// <summary>
        /// 文件类型
        /// </summary>
        public string file_ext { get; set; }
    }
}
