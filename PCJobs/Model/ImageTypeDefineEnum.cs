using System.ComponentModel;

namespace PCJobs.Model
{
    /// <summary>
    /// 文件类型枚举
    /// </summary>
    public enum ImageTypeDefineEnum
    {   [Description("1")]
        Origin = 100,  //原图

        /// <summary>
        /// The Description text holds a 1–7 ordinal that differs from the numeric value, for
        /// example Rough is 101 with Description 2.
        /// </summary>
        [Description("2")]
        Rough = 101,  //初修图

        [Description("3")]
        Fine = 102,   //精修图

        [Description("4")]
        Plate = 103,  //套版图

        [Description("5")]
        Shift = 106,  //改片图

        [Description("6")]
        Doc = 200,  //文档

        [Description("7")]
        Vedio = 300,  //视频
    }
}
