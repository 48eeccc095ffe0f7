/*
 * Answers finished-product count requests over Redis. JobProc subscribes to GetFinishProductCount;
 * for each message addressed to this retoucher, the handler counts the files directly in the
 * order's upload folder and publishes the count on PostFinishProductCount. If that folder is
 * missing, it counts the order's 成品 folder instead, and a count of zero publishes nothing. JobDone
 * reports success as soon as the subscription call completes, whether or not any message has
 * arrived.
 */
using Exceptionless;
using Newtonsoft.Json;
using PCJobs.Model;
using RedisHelper;
using System;
using System.IO;
using System.Linq;
using System.Web;

namespace PCJobs
{
    public class ProdCountJob : IJob
    {
        public string JobName => "成品统计";
        public event JobDoneHandler JobDone;
        public bool RunOnce { get => true;}

        private static void GetFinishProductCountSubscribe()
        {   
            //注册Redis订阅事件
            RedisServer redisSubServer1 = new RedisServer(1, ConfigManager.redis_server_addr);
            // The handler runs once per message and publishes its reply through the same
            // redisSubServer1 instance.
            redisSubServer1.SubscribeAsync("GetFinishProductCount", (string contant) =>
            {
                Common.ProdCountJobWriteLog("收到私有云的订单成品数量统计订阅，请求数据："+ contant);
                ExceptionlessClient.Default.SubmitLog("收到私有云的订单成品数量统计订阅，请求数据：" + contant);
                GetWorkOfficeOrderInfoModel currentwos = JsonConvert.DeserializeObject<GetWorkOfficeOrderInfoModel>(contant);
                // Each PC answers only messages whose retoucher_id equals its own configured
                // RetoucherID.
                if (currentwos.retoucher_id != ConfigManager.RetoucherID)
                {
                    Common.ProdCountJobWriteLog("不是当前修片师的PC端，订阅结束。");
                    ExceptionlessClient.Default.SubmitLog("不是当前修片师的PC端，订阅结束。");
                    return;
                }
                string customName = currentwos.customer_name;
                string customPath = string.IsNullOrWhiteSpace(customName) ? "" : "_" + customName;
                // The path is PCDir\order_customer\文件上传\ followed by the string form of
                // procedure_value.
                string path = ConfigManager.PCDir + "\\" + currentwos.order_num + customPath + "\\文件上传\\" + currentwos.procedure_value.ToString();
                if (Directory.Exists(path))
                {
                    // EnumerateFiles counts only files directly in the folder, not files in
                    // subfolders.
                    var finishCount = Directory.EnumerateFiles(path).Count();
                    if (finishCount > 0)
                    {
                        UpdateFinishProductCountModel uwimd = new UpdateFinishProductCountModel()
                        {
                            finish_product_count = finishCount,
                            order_num = currentwos.order_num,
                            procedure_value = (int)currentwos.procedure_value
                        };
                        var res = JsonConvert.SerializeObject(uwimd);
                        long num = redisSubServer1.Publish("PostFinishProductCount", res);
                        Common.ProdCountJobWriteLog(string.Format("PC端发布统计的成品数量给到私有云，发布数量：{0}，数据：", num) + res);
                        ExceptionlessClient.Default.SubmitLog(string.Format("PC端发布统计的成品数量给到私有云，发布数量：{0}，数据：", num) + res);
                    }
                }
                else
                {
                    // The fallback is the order folder without the customer suffix, the same
                    // PCDir\order\成品 layout that DownloadFile uploads into when PCDir\order\
                    // exists.
                    path = ConfigManager.PCDir + "\\" + currentwos.order_num + "\\成品";
                    if (Directory.Exists(path))
                    {
                        var finishCount = Directory.EnumerateFiles(path).Count();
                        if (finishCount > 0)
                        {
                            UpdateFinishProductCountModel uwimd = new UpdateFinishProductCountModel()
                            {
                                finish_product_count = finishCount,
                                order_num = currentwos.order_num,
                                procedure_value = (int)currentwos.procedure_value
                            };
                            var res = JsonConvert.SerializeObject(uwimd);
                            long num = redisSubServer1.Publish("PostFinishProductCount", res);
                            Common.ProdCountJobWriteLog(string.Format("PC端发布统计的成品数量给到私有云，发布数量：{0}，数据：", num) + res);
                            ExceptionlessClient.Default.SubmitLog(string.Format("PC端发布统计的成品数量给到私有云，发布数量：{0}，数据：", num) + res);
                        }
                    }
                    else
                    {
                        Common.ProdCountJobWriteLog("还未接单，" + currentwos.order_num+ " 订单成品路径不存在 ：" + path);
                        ExceptionlessClient.Default.SubmitLog("还未接单，" + currentwos.order_num + " 订单成品路径不存在 ：" + path);
                    }
                }
            }).Wait();
        }

        /// <summary>
        /// Blocks on the subscription task, then reports success through JobDone and returns an
        /// empty string.
        /// </summary>
        public string JobProc()
        {
            GetFinishProductCountSubscribe();
            JobDone?.Invoke(JobName, true, "同步成功");
            return string.Empty;
        }
    }
}
