using System;

namespace CommonUtil.Enum
{
    /// <summary>
    /// 订单流程
    /// </summary>
    public enum ProcedureValueEnum
    {
        /// <summary>
        /// 下发
        /// </summary>
        下发 = 3,
        /// <summary>
        /// 转档
        /// </summary>
        转档 = 10,

        /// <summary>
        /// 调色
        /// </summary>
        调色 = 20,

        /// <summary>
        /// 初修
        /// </summary>
        初修 = 30,

        /// <summary>
        /// 精修
        /// </summary>
        精修 = 40,

        /// <summary>
        /// 审核
        /// </summary>
        审核 = 50,

        /// <summary>
        /// 改片
        /// </summary>
        改片 = 60,

        /// <summary>
        /// 套版设计
        /// </summary>
        套版设计 = 70,

        /// <summary>
        /// 用户确认
        /// </summary>
        用户确认 = 80,

        /// <summary>
        /// 已下发
        /// </summary>
        已下发 = 90,

        /// <summary>
        /// 挂起
        /// </summary>
        挂起 = 200
    }

}
