/*
 * Plain data-transfer classes for file-upload results, download requests, task progress,
 * correction-queue arguments and retouching-completion payloads; none holds logic. uploadFileRes1
 * nests sonFile lists for related files, and both carry fileListNoCls entries. JingXiuInfo bundles
 * an EndInfoModel with finish records that reuse the OrderImageInfo and PlateToFineImageInfo
 * per-image records keyed by file id. The Required attributes on InsertCorrectQueueV2Arg act only
 * when a DataAnnotations validator is run over an instance.
 */
using PCJobs.Enum;
using PCJobs.RabbitMq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PCJobs.Model
{
    /// <summary>
    /// Top-level file record whose thumbs, refs, pres, shifts and shis lists hold related files as
    /// sonFile; a list absent from the input stays null rather than empty.
    /// </summary>
    public class uploadFileRes1
    {
        public List<sonFile> thumbs { get; set; }
        public List<sonFile> refs { get; set; }
        public List<sonFile> pres { get; set; }
        /// <summary>
        /// mainFileId is a non-nullable long here but long? in sonFile, so a root record with no
        /// main file reads as 0.
        /// </summary>
        public long mainFileId { get; set; }
        public List<fileListNoCls> fileListNos { get; set; }
        public string url { get; set; }
        public int step { get; set; }
        public int uploadType { get; set; }
        public string ossKey { get; set; }
        public string bucket { get; set; }
        public string creater { get; set; }
        public string createTime { get; set; }
        public string createAppId { get; set; }
        public string md5 { get; set; }
        public int height { get; set; }
        public int width { get; set; }
        /// <summary>
        /// ossSize and size are plain int here, capping them at 2,147,483,647, while sonFile makes
        /// both nullable; a JSON null cannot be stored in these two.
        /// </summary>
        public int ossSize { get; set; }
        public int size { get; set; }
        public string fileExtension { get; set; }
        public int state { get; set; }
        /// <summary>
        /// thumbnSize is int? here but string in sonFile, so code moving values between the two
        /// types has to convert.
        /// </summary>
        public int? thumbnSize { get; set; }
        public string oriType { get; set; }
        public int? type { get; set; }
        public string fileName { get; set; }
        public long? fileId { get; set; }
        public List<sonFile> shifts { get; set; }
        public List<sonFile> shis { get; set; }
    }

    /// <summary>
    /// Related-file record; apart from step, uploadType and height, which are plain int, its
    /// numeric fields are nullable, so an absent value stays null instead of becoming 0.
    /// </summary>
    public class sonFile
    {
        public string url { get; set; }
        public int step { get; set; }
        public int uploadType { get; set; }       
        public string ossKey { get; set; }
        public string bucket { get; set; }
        public string creater { get; set; }
        public string createTime { get; set; }
        public string createAppId { get; set; }
        public string md5 { get; set; }
        public List<fileListNoCls> fileListNos { get; set; }
        public int height { get; set; }
        public int? ossSize { get; set; }
        public int? size { get; set; }
        public string fileExtension { get; set; }
        public int? state { get; set; }
        public string thumbnSize { get; set; }
        public string oriType { get; set; }
        public int? type { get; set; }
        public string fileName { get; set; }
        public long? fileId { get; set; }
        public int? width { get; set; }
        public long? mainFileId { get; set; }
    }

    /// <summary>
    /// Every field is nullable or a string, so a partly filled entry deserializes without any field
    /// being set to 0.
    /// </summary>
    public class fileListNoCls
    {
        public long? id { get; set; }
        public string fileListNo { get; set; }
        public long? fileId { get; set; }
        public int? type { get; set; }
        public string bizNo { get; set; }
        public string createTime { get; set; }
        public int? position { get; set; }
    }

    /// <summary>
    /// 原片下载
    /// </summary>
    public class WebPageDownloadModel
    {
        public string orderNum { get; set; }
        public string customerName { get; set; }
        public int imageType { get; set; }
        public List<DownLoadImages> downloadImages { get; set; }
    }
    public class DownLoadImages
    {
        public string downloadFileName { get; set; }
        public string downloadFileUrl { get; set; }
    }
    /// <summary>
    /// 任务进度
    /// </summary>
    public class TaskScheduleModel
    {
        /// <summary>
        /// The = 0 initializers match the int default, so a new instance reports id 0, zero images
        /// and zero progress until set; instances are handed to the AddGridDataEvnt delegate
        /// together with an int actype.
        /// </summary>
        public int id { get; set; } = 0;
        public string orderNum { get; set; }
        public int ImageTotal { get; set; } = 0;
        public int imageSchedule { get; set; } = 0;
        public string customName { get; set; }
        public string ScheduleValue { get; set; }
    }

    /// <summary>
    /// Required never fails on the int and long properties, since a value type is never null, so
    /// task_id 0 passes; on the string properties it rejects null, empty and whitespace-only text.
    /// </summary>
    public class InsertCorrectQueueV2Arg
    {
        /// <summary>
        /// APIAccessToken, scene_id and channel_id carry no Required attribute, so validation
        /// accepts them as null.
        /// </summary>
        public string APIAccessToken { get; set; }

        [Required(ErrorMessage = "{0} 不能为空")]
        public int task_id { get; set; }

        [Required(ErrorMessage = "{0} 不能为空")]
        public long file_id { get; set; }
        
        [Required(ErrorMessage = "{0} 不能为空")]
        public long ref_ori_file_id { get; set; }

        [Required(ErrorMessage = "{0} 不能为空")]
        public string new_name { get; set; }

        [Required(ErrorMessage = "{0} 不能为空")]
        public string file_path { get; set; }
        
        [Required(ErrorMessage = "{0} 不能为空")]
        public string origin_order_no { get; set; }
        
        public string scene_id { get; set; }
        
        public string channel_id { get; set; }

        [Required(ErrorMessage = "{0} 不能为空")]
        public string file_list_no { get; set; }
    }

    /// <summary>
    /// order_state and procedure_value are strings here, whereas EndInfoModel and GalsavanInfo type
    /// them as enums, so values read here need converting before comparison with OrderStateEnum or
    /// ProcedureValueEnum.
    /// </summary>
    public class image_correct_realstate_model
    {
        public string order_num { get; set; }
        public string origin_order_num { get; set; }
        public int branch_id { get; set; }
        public int store_id { get; set; }
        public string order_state { get; set; }
        public string procedure_value { get; set; }
        public int is_download { get; set; }
        public int client_proc_sync { get; set; }
        public string user_login { get; set; }
        public int workoffice_id { get; set; }
    }


    /// <summary>
    /// A JSON number such as 3 for queueAction binds to MqQueueEnum.chuxiudownload; an integer with
    /// no matching member still binds as that raw enum value.
    /// </summary>
    public class ResConsumerModel
    {
        /// <summary>
        /// 调用的方法名
        /// </summary>
        public MqQueueEnum queueAction { get; set; }

        /// <summary>
        /// 传入的APIjson内容，反序列化调用方法
        /// </summary>
        public string msgContant { get; set; }
    }


    /// <summary>
    /// 初修图复制到精中
    /// </summary>
    public class GetFinePhotos
    {
        public string order_num { get; set; }
        /// <summary>
        /// origin_order_no here versus origin_order_num in GalsavanInfo and
        /// GetTaskFinishedInfoModel: JSON binding matches each spelling separately, so a payload
        /// must use the key of the class it targets.
        /// </summary>
        public string origin_order_no { get; set; }
        public string customer_name { get; set; }
        public List<OriginImageInfo> originImages { get; set; }
    }

    /// <summary>
    /// 初修完成的API使用
    /// </summary>
    public class GalsavanInfo
    {
        public string order_num { get; set; }
        public string origin_order_num { get; set; }
        /// <summary>
        /// procedure_value is an enum, so a JSON 40 binds to ProcedureValueEnum.精修, while
        /// order_state beside it stays a plain int.
        /// </summary>
        public ProcedureValueEnum procedure_value { get; set; }
        public string retoucher_id { get; set; }
        public int order_state { get; set; }
        public string customer_name { get; set; }
        public int repair_type { get; set; }
    }


    /// <summary>
    /// 精修完成的API使用
    /// </summary>
    public class JingXiuInfo
    {
        public EndInfoModel EndInfo { get; set; }
        public List<GetTaskFinishedInfoModel> FinishedInfos { get; set; }
    }

    public class GetTaskFinishedInfoModel
    {
        public List<string> work_order_num { get; set; }
        public string order_num { get; set; }
        public string origin_order_num { get; set; }
        public string retoucher_id { get; set; }
        public List<OrderImageInfo> orderImages { get; set; }
        //专用
        public OrderStateEnum order_state { get; set; }
        public List<PlateToFineImageInfo> plateToFineImages { get; set; }
    }


    /// <summary>
    /// Shares plate_task_product_id, origin_order_no, origin_order_lineno, file_id, file_name and
    /// original_file_name with OrderImageInfo, adds product_name, file_ext and file_path, and has
    /// no filelistno, image_type or reference ids.
    /// </summary>
    public class PlateToFineImageInfo
    {
        public long plate_task_product_id { get; set; }
        public string product_name { get; set; }
        public string origin_order_no { get; set; }
        public string origin_order_lineno { get; set; }
        public long file_id { get; set; }
        public string file_name { get; set; }
        public string file_ext { get; set; }
        public string original_file_name { get; set; }
        public string file_path { get; set; }
    }



    public class GetCPhotosModel
    {
        public string order_num { get; set; }
        public List<OriginImageInfo> originImages { get; set; }
    }

    public class EndInfoModel
    {
        /// <summary>
        /// 衔接业务系统【精修图返回】
        /// </summary>
        public int realstate_id { get; set; }

        /// <summary>
        /// 派单号
        /// </summary>
        public string order_num { get; set; }

        /// <summary>
        /// 原始任务号【业务订单系统订单编号】
        /// </summary>
        public string origin_order_num { get; set; }

        /// <summary>
        /// 任务类型枚举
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
        /// 是否已经下载 = 0 = 未下载；1=已下载
        /// </summary>
        public int? is_download { get; set; }

        /// <summary>
        /// 任务状态，作废，挂起则赋值
        /// </summary>
        public OrderStateEnum order_state { get; set; }

        /// <summary>
        /// 客户姓名
        /// </summary>
        public string customer_name { get; set; }

        /// <summary>
        /// [修片图片]
        /// </summary>
        public List<OrderImageInfo> orderImages { get; set; }

        /// <summary>
        /// 路由类型
        /// </summary>
        public int route_type { get; set; }
    }

    /// <summary>
    /// ref_file_id and fine_ref_file_id are non-nullable long, so a missing reference reads as 0
    /// rather than null.
    /// </summary>
    public class OrderImageInfo
    {
        public long plate_task_product_id { get; set; }
        /// <summary>
        /// 文件组号
        /// </summary>
        public string filelistno { get; set; }
        /// <summary>
        /// ori订单编号
        /// </summary>
        public string origin_order_no { get; set; }
        /// <summary>
        /// ori订单产品编号
        /// </summary>
        public string origin_order_lineno { get; set; }
        /// <summary>
        /// [修图的产品FID]
        /// </summary>
        public long file_id { get; set; }
        /// <summary>
        /// 加工后文件名称
        /// </summary>
        public string file_name { get; set; }
        /// <summary>
        /// 原文件名
        /// </summary>
        public string original_file_name { get; set; }
        /// <summary>
        /// 文件类型  1=初修图 2=精修图
        /// </summary>
        public int image_type { get; set; }
        /// <summary>
        /// 引用ori图的FID
        /// </summary>
        public long ref_file_id { get; set; }
        /// <summary>
        /// 引用初修图的FID
        /// </summary>
        public long fine_ref_file_id { get; set; }
    }

    /// <summary>
    /// 上传图片返回结果
    /// </summary>
    public class UploadImageModel
    {
        public string FileName { get; set; }
        public string OriginFileName { get; set; }

        /// <summary>
        /// error等于1--正常，error等于0--错误
        /// </summary>
        public int Error { get; set; }

        /// <summary>
        /// 错误消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// fileId and originFileLength are strings here, while the other models hold file ids as
        /// long, so they need parsing before being matched against those.
        /// </summary>
        public string fileId { get; set; }
        public string filePath { get; set; }
        public string originFileLength { get; set; }
    }
}
