using System;

namespace CommonUtil.Enum
{
    /// <summary>
    /// 订单状态
    /// </summary>
    public enum OrderStateEnum
    {
        /// <summary>
        /// 就绪
        /// </summary>
        就绪 = 10,
        /// <summary>
        /// 下发中
        /// </summary>
        下发中 = 20,
        /// <summary>
        /// 已派发
        /// </summary>
        已派发 = 30,
        /// <summary>
        /// 初修中
        /// </summary>
        初修中 = 40,
        /// <summary>
        /// 精修中
        /// </summary>
        精修中 = 50,
        /// <summary>
        /// 任务完成
        /// </summary>
        任务完成 = 60,
        /// <summary>
        /// 精修完成
        /// </summary>
        精修完成 = 70,
        /// <summary>
        /// 改片中
        /// </summary>
        改片中 = 80,
        /// <summary>
        /// 作废
        /// </summary>
        作废 = 90
    }

}
