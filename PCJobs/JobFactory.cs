/*
 * Single startup entry point that configures Exceptionless error reporting, starts the queue
 * consumer, and resumes stored jobs. It relays its own UI events to ConsumerHandler.
 */
using Exceptionless;
using PCJobs.RabbitMq;
using RedisHelper;
using System.Configuration;

namespace PCJobs
{
    public static class JobFactory
    {
        /// <summary>
        /// 开始之前做处理的一些方法，入口
        /// </summary>
        public static event JobDoneHandler OnStart;
        /// <summary>
        /// 任务完成之后做一些方法，入口
        /// </summary>
        public static event JobDoneHandler OnFinish;
        /// <summary>
        /// 文件更新自动上传,弹出消息窗口
        /// </summary>
        public static event ShowMessage ShowMsg;
        /// <summary>
        /// 打开排程中的处理方法
        /// </summary>
        public static event OpenScheForm openScheForm;

        /// <summary>
        /// `+=` copies the delegates JobFactory holds at this moment, so handlers must be attached
        /// to JobFactory before Init. Anything added afterwards never reaches ConsumerHandler.
        /// Listening starts before stored rows are resumed. Init always returns true once these
        /// calls complete.
        /// </summary>
        public static bool Init()
        {
            ExceptionlessClient.Default.Configuration.ApiKey =ConfigManager.ApiKey;
            ExceptionlessClient.Default.Configuration.ServerUrl = ConfigManager.ServerUrl;

            ExceptionlessClient.Default.SubmitLog("进入PC端内部引擎");
            RedisHelper.Common.CloudLog("进入PC端内部引擎");

            var handlerMQ = new ConsumerHandler(ConfigManager.RabbitmqHost);
            ConsumerHandler.OnStart += OnStart;
            ConsumerHandler.OnFinish += OnFinish;
            ConsumerHandler.ShowMsg += ShowMsg;
            ConsumerHandler.openScheForm += openScheForm;
            handlerMQ.connectConsumer();
            handlerMQ.ContinueTask();
            return true;
        }

    }
}
