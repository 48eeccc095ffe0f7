/*
 * Integer-coded enums for order states, download and upload folder kinds, and procedure steps.
 * Each member has an explicit value, so stored or sent numbers map to members by value, not by
 * declaration order.
 */
using System;

namespace PCJobs.Enum
{
    /// <summary>
    /// 任务状态枚举
    /// </summary>
    public enum OrderStateEnum
    {
        就绪 = 10,
        下发中 = 20,
        已派发 = 30,
        初修中 = 40,
        精修中 = 50,
        任务完成 = 60,
        精修完成 = 70,
        改片中 = 80,
        作废 = 90,
        套版完成 = 100
    }
    /// <summary>
    /// 下载目录，值为 DownloadFloderPath.dnpairs 的键
    /// </summary>
    public enum DownloadFloderPathEnum
    {
        /// <summary>
        /// These values must stay in step with the keys of DownloadFloderPath.dnpairs; 10, 40, 50
        /// and 70 are all present there.
        /// </summary>
        下载原图文件 = 10,
        下载转档图片 = 40,
        下载精修图文件 = 50,
        套版文件 = 70
    }
    /// <summary>
    /// 上传目录，值为 UploadFloderPath.uppairs 的键
    /// </summary>
    public enum UploadFloderPathEnum
    {
        上传转档后的工程文件 = 10,
        上传精修图后的工程文件 = 40
    }
    public enum ProcedureValueEnum
    {
        下发 = 3,
        转档 = 10,
        调色 = 20,
        初修 = 30,
        精修 = 40,
        审核 = 50,
        改片 = 60,
        套版设计 = 70,
        用户确认 = 80,
        已下发 = 90,
        挂起 = 200
    }
}
