using PCJobs.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;

namespace PCJobs.Model
{
    /// <summary>
    /// Base type that carries the access token for API requests.
    /// </summary>
    public class AuthcationViewModel
    {
        public string APIAccessToken { get; set; }
    }
    /// <summary>
    /// Validation checks only TaskNo. The rule that ImageType or FileIds must be set is not
    /// enforced by any attribute here.
    /// </summary>
    public class BasicFileReqest : AuthcationViewModel
    {

        /// <summary>
        /// 厂商任务编号（长度限制16）(必填)
        /// </summary>
        [Required(ErrorMessage = "{0} 不能为空")]
        public String TaskNo { get; set; }

        /// <summary>
        /// 图片类型（见文件类型枚举）(可选，ImageType，FileIds 必须有一个非空)
        /// </summary>
        public int? ImageType { get; set; }

        /// <summary>
        /// 文件ID列表(可选，ImageType，FileIds 必须有一个非空)
        /// </summary>
        public List<long> FileIds { get; set; }
    }


    /// <summary>
    /// 文件信息
    /// </summary>
    public class BasicFileInfoViewModel
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        [Required(ErrorMessage = "{0} 不能为空")]
        public long FileId { get; set; }

        /// <summary>
        /// 原图文件ID
        /// </summary>
        public long? OriginFileId { get; set; }


        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public int FileSize { get; set; }

        /// <summary>
        /// 文件Hash
        /// </summary>
        public string FileMD5 { get; set; }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FileURL { get; set; }

        /// <summary>
        /// 原始文件名称
        /// </summary>
        public string OriginalFileName { get; set; }

        /// <summary>
        /// 文件列表编号（JD或者WX编号）
        /// </summary>
        public string FileListNo { get; set; }

        /// <summary>
        /// 图片类型（见文件类型枚举）
        /// </summary>
        [Required]
        public ImageTypeDefineEnum ImageType { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 缩略图列表
        /// </summary>
        public List<BaseThumbInfoViewModel> ThumbInfos { get; set; }
    }

    /// <summary>
    /// 缩略图信息
    /// </summary>
    public class BaseThumbInfoViewModel
    {
        /// <summary>
        /// 缩略图ID
        /// </summary>
        public long ThumbFileId { get; set; }

        /// <summary>
        /// 缩略图尺寸
        /// </summary>
        public int ThumbSize { get; set; }

        /// <summary>
        /// 缩略图路径
        /// </summary>
        public string ThumbURL { get; set; }

        /// <summary>
        /// 图片宽度
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 图片高度
        /// </summary>
        public int Height { get; set; }
    }

}
