using System;

namespace PCJobs.Enum
{
    /// <summary>
    /// 任务状态枚举
    /// </summary>
    public enum OrderStateEnum
    {
        /// <summary>
        /// Values step by 10, so their order matches the order of stages.
        /// </summary>
        就绪 = 10,
        下发中 = 20,
        已派发 = 30,
        初修中 = 40,
        精修中 = 50,
        任务完成 = 60,
        精修完成 = 70,
        改片中 = 80,
        作废 = 90
    }
    /// <summary>
    /// Stage codes. 挂起 is 200, well above the normal stage range.
    /// </summary>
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
