/*
 * Listens on a per-user RabbitMQ queue, records each new message as a pending row in a local
 * SQLite schedule table, and runs the matching download or upload job on a background task. Each
 * job is wrapped by DownloadItemChange or UploadItemChange, which raise the static UI events
 * before and after the work. Every job deletes its schedule row through DelUploadQueue once its
 * work has run. On startup, ContinueTask reads the stored rows back and re-runs the same consumers
 * with isContinue set, so the same job methods serve both live and resumed work.
 */
using BRARENEX.Framework.RabbitMQ.Integration;
using BRARENEX.Framework.RabbitMQ.Integration.MQEventArgs;
using BRARENEX.Framework.RabbitMQ.RabbitMQ;
using Newtonsoft.Json;
using PCJobs.RabbitMq;
using RabbitMQ.Client;
using RedisHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Exceptionless;

namespace PCJobs
{
    public class ConsumerHandler
    {
        /// <summary>
        /// Static, so each new instance overwrites the host and login shared by all instances.
        /// </summary>
        private static string _rabbitMqHost;
        private static string _userlogin;
        private readonly RabbitMq.RabbitConsumerToPcStation _rabbit;
        private readonly UploadFile _uploadFile;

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

        #region public methods of instance method

        /// <summary>
        /// Reads the login from ConfigManager.RetoucherID; connectConsumer later uses it to build
        /// the queue name.
        /// </summary>
        public ConsumerHandler(string rabbitMqHost)
        {
            _rabbitMqHost = rabbitMqHost;
            _userlogin = ConfigManager.RetoucherID;
            _rabbit = new RabbitMq.RabbitConsumerToPcStation(_rabbitMqHost);
            _uploadFile = new UploadFile(ConfigManager.ApiServerAdress);
        }

        /// <summary>
        /// Raises openScheForm on a pool thread and waits 600 ms before reporting. It then runs the
        /// action synchronously on the calling thread between two OnStart reports, waits one
        /// second, and raises OnFinish with empty text. Each consumer calls it from inside a
        /// Task.Run, so these waits block only that pool thread.
        /// </summary>
        private void DownloadItemChange(Action action, string order_num)
        {
            Task.Run(() =>
            {
                openScheForm.Invoke();
            });
            Task.Delay(600).Wait();
            OnStart?.Invoke("下载", true, $"[{order_num} 执行中]");
            action.Invoke();
            OnStart?.Invoke("下载", true, $"[{order_num} 执行完成]");
            Task.Delay(1000).Wait();

            OnFinish?.Invoke("下载", true, "");
        }

        /// <summary>
        /// Same sequence as DownloadItemChange, reported under the upload label.
        /// </summary>
        private void UploadItemChange(Action action, string order_num)
        {
            Task.Run(() =>
            {
                openScheForm.Invoke();
            });
            Task.Delay(600).Wait();
            OnStart?.Invoke("上传", true, $"[{order_num} 执行中]");
            action.Invoke();
            OnStart?.Invoke("上传", true, $"[{order_num} 执行完成]");
            Task.Delay(1000).Wait();
            OnFinish?.Invoke("上传", true, "");
        }

        /// <summary>
        /// Builds the queue arguments once per call, then returns a callback that copies the
        /// remaining options from the consumer's own option set. x-message-ttl drops a message that
        /// has waited longer than its value in milliseconds. x-expires deletes the queue after it
        /// has gone unused for that long.
        /// </summary>
        private Action<ConsumeQueueOptions> GetConfigure()
        {
            Dictionary<string, object> Arguments = new Dictionary<string, object>();
            int m = 1800000; //1800000是30分钟，86400000是24小时
            int p = 2400000; //2400000是40分钟，86400000是24小时
            Arguments.Add("x-message-ttl", m);
            Arguments.Add("x-expires", p);
            return (options) =>
            {
                options.AutoDelete = _rabbit.rabbitConsumerOptions.AutoDelete;
                options.Durable = _rabbit.rabbitConsumerOptions.Durable;
                options.AutoAck = _rabbit.rabbitConsumerOptions.AutoAck;
                options.Arguments = Arguments;
                options.FetchCount = _rabbit.rabbitConsumerOptions.FetchCount;
                // In AMQP, delivery mode 1 marks messages as non-persistent.
                options.DeliveryMode = 1; //控制消息在rabbit里存放方式
            };
        }

        /// <summary>
        /// Subscribes to the queue named from the login. For each message it acknowledges, parses
        /// and checks for duplicates, then stores a row and dispatches the job on its own task, so
        /// the listener callback returns without waiting for the work to finish.
        /// </summary>
        public void connectConsumer()
        {
            RedisHelper.Common.CloudLog("注册并且监听消费者！");
            var queuename = MqQueueName.connect(_userlogin);
            _rabbit.Consumer.Listen(queuename, GetConfigure(), (action) =>
            {
                var messagestr = action.Body;
                var result = $"{queuename} 收到一个消费消息：" + messagestr;
                RedisHelper.Common.CloudLog(result);
                // The message is acknowledged before it is parsed, so a message that fails later
                // in this callback is not redelivered by the broker.
                action.Commit();
                var handlermodel = JsonConvert.DeserializeObject<Model.ResConsumerModel>(messagestr);
                #region 入库的消息和之前的进行Check
                var tcontant = handlermodel.msgContant;
                // Compares against rows still in state 0 with the same action. A message whose
                // content matches one of them exactly is dropped here without a new row or job.
                var orderSchedules = SQLite.OrderScheduleDal.GetOrderSchedule(OrderState: 0, queueAction: handlermodel.queueAction.ToString());
                if (orderSchedules.Exists((m) => m.ConsumerContent.Equals(tcontant)))
                {
                    return;
                }
                #endregion
                // The new GUID ties the stored row to the job, and every consumer deletes that row
                // by this GUID when its work has run.
                var guid = Guid.NewGuid().ToString();
                SQLite.tbOrderSchedule resInsertModel = new SQLite.tbOrderSchedule()
                {
                    Guid = guid,
                    queueAction = handlermodel.queueAction.ToString(),
                    ConsumerContent = handlermodel.msgContant,
                    OrderState = 0
                };
                //数据插入
                SQLite.OrderScheduleDal.InsertUploadQueue(new List<SQLite.tbOrderSchedule>() { resInsertModel });

                //开启消费任务                
                Task.Run(() =>
                {
                    // Actions with no case here still get a stored row but start no job.
                    switch (handlermodel.queueAction)
                    {
                        case MqQueueEnum.origin:
                            originConsumer(handlermodel.msgContant, guid);
                            break;
                        case MqQueueEnum.zduploading:
                            zduploadingConsumer(handlermodel.msgContant, guid);
                            break;
                        case MqQueueEnum.chuxiudownload:
                            chuxiudownloadConsumer(handlermodel.msgContant, guid);
                            break;
                        case MqQueueEnum.jingxiuupload:
                            jingxiuuploadConsumer(handlermodel.msgContant, guid);
                            break;
                        case MqQueueEnum.jingxiudownload:
                            jingxiudownloadConsumer(handlermodel.msgContant, guid);
                            break;
                        case MqQueueEnum.plateImgDownload:
                            plateImgDownloadConsumer(handlermodel.msgContant, guid);
                            break;
                        case MqQueueEnum.webPageDownload:
                            webPageDownloadConsumer(handlermodel.msgContant, guid);
                            break;
                    }
                });
            });
        }

        /// <summary>
        /// Starts one task per stored row, each running in parallel. The foreach variable is fresh
        /// on every iteration, so each lambda sees its own row.
        /// </summary>
        public void ContinueTask()
        {
            var items = SQLite.OrderScheduleDal.GetUploadQueues();
            if (items != null && items.Count>0)
            {
                foreach (var item in items)
                {
                    Task.Run(() =>{
                        var guid = item.Guid;
                        var content = item.ConsumerContent;
                        try
                        {
                            // The stored action is the enum name as text, so it is matched against
                            // the MqQueueEnum names here.
                            switch (item.queueAction)
                            {
                                case nameof(MqQueueEnum.origin):
                                    originConsumer(content, guid, isContinue: true);
                                    break;
                                case nameof(MqQueueEnum.zduploading):
                                    zduploadingConsumer(content, guid, isContinue: true);
                                    break;
                                case nameof(MqQueueEnum.chuxiudownload):
                                    chuxiudownloadConsumer(content, guid, isContinue: true);
                                    break;
                                case nameof(MqQueueEnum.jingxiuupload):
                                    jingxiuuploadConsumer(content, guid, isContinue: true);
                                    break;
                                case nameof(MqQueueEnum.jingxiudownload):
                                    jingxiudownloadConsumer(content, guid, isContinue: true);
                                    break;
                                case nameof(MqQueueEnum.plateImgDownload):
                                    plateImgDownloadConsumer(content, guid, isContinue: true);
                                    break;
                                case nameof(MqQueueEnum.webPageDownload):
                                    webPageDownloadConsumer(content, guid, isContinue: true);
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            // A consumer that throws has its row deleted here, so it is not
                            // resumed again.
                            SQLite.OrderScheduleDal.DelUploadQueue(guid);
                        }
                    });
                }
            }
        }
        #endregion

        #region private methods of instance methods

        /// <summary>
        /// Appending the separator before comparing keeps a sibling folder from matching. With
        /// PCDir "C:\PC", the base becomes "C:\PC\", so "C:\PC2\x" fails the check while "C:\PC\x"
        /// passes. GetFullPath resolves ".." segments first, so a path that climbs out of PCDir
        /// also fails. The comparison ignores case.
        /// </summary>
        private static bool IsInsidePCDir(string path)
        {
            var baseDir = System.IO.Path.GetFullPath(ConfigManager.PCDir + "\\");
            return System.IO.Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Downloads the originals, then deletes the row. When is_automatic is 2, it also prepares
        /// the order's working folders and sorts plate images into product subfolders.
        /// </summary>
        private void originConsumer(string jsonObj, string guid, bool isContinue = false)
        {

            var cPhotos = JsonConvert.DeserializeObject<Model.BeginInfoModel>(jsonObj);
            DownloadItemChange(() =>
            {
                DownloadFile downloadFile = new DownloadFile(cPhotos);
                downloadFile.Download("原图", true);
                SQLite.OrderScheduleDal.DelUploadQueue(guid);

                if (cPhotos.is_automatic == 2)
                {
                    var order_num = cPhotos.order_num;
                    var customer_name = cPhotos.customer_name;
                    // An empty or whitespace customer name adds nothing, so the folder is named by
                    // order number alone, for example "A1" rather than "A1_Li".
                    var customer_name_str = string.IsNullOrWhiteSpace(customer_name) ? "" : "_" + customer_name;
                    var downloadConvertedFilePath = ConfigManager.PCDir + "\\" + order_num + customer_name_str + "\\文件下载\\" + Model.DownloadFloderPath.dnpairs[(int)Enum.DownloadFloderPathEnum.下载转档图片];
                    // Any folder that would resolve outside PCDir stops the extra steps; the row
                    // is already deleted by then.
                    if (!IsInsidePCDir(downloadConvertedFilePath)) return;
                    if (!Directory.Exists(downloadConvertedFilePath)) { Directory.CreateDirectory(downloadConvertedFilePath); }

                    var uploadConvertedFilePath = ConfigManager.PCDir + "\\" + order_num + customer_name_str + "\\文件上传\\" + Model.UploadFloderPath.uppairs[(int)Enum.UploadFloderPathEnum.上传转档后的工程文件];
                    if (!IsInsidePCDir(uploadConvertedFilePath)) return;
                    if (!Directory.Exists(uploadConvertedFilePath)) { Directory.CreateDirectory(uploadConvertedFilePath); }

                    var uploadPlateFilePath = ConfigManager.PCDir + "\\" + order_num + customer_name_str + "\\文件上传\\" + Model.UploadFloderPath.uppairs[(int)Enum.UploadFloderPathEnum.上传精修图后的工程文件];
                    if (!IsInsidePCDir(uploadPlateFilePath)) return;
                    if (!Directory.Exists(uploadPlateFilePath)) { Directory.CreateDirectory(uploadPlateFilePath); }

                    var originDirPath = ConfigManager.PCDir + "\\" + order_num + customer_name_str + "\\文件下载\\" + Model.DownloadFloderPath.dnpairs[(int)Enum.DownloadFloderPathEnum.下载原图文件];
                    var downloadFileDir = ConfigManager.PCDir + "\\" + order_num + customer_name_str + "\\文件下载\\" + Model.DownloadFloderPath.dnpairs[(int)Enum.DownloadFloderPathEnum.套版文件];
                    if (!IsInsidePCDir(originDirPath) || !IsInsidePCDir(downloadFileDir)) return;

                    // Only files that IsImageFile accepts are counted. Sorting runs only when that
                    // count equals the number of originals in the message, so a partial download
                    // skips it.
                    var num = Directory.EnumerateFiles(originDirPath).Where(m => RedisHelper.Common.IsImageFile(m)).Count();
                    if (num == cPhotos.originImages.Count)
                    {
                        if (cPhotos.plateToFineImages != null)
                        {

                            foreach (var item in cPhotos.plateToFineImages)
                            {
                                var originOldPath = originDirPath + "\\" + item.file_name;
                                // The subfolder takes the last three characters of
                                // origin_order_lineno, so "L00012" with product "Album" gives
                                // "012-Album". A line number shorter than three characters makes
                                // Substring throw.
                                var finedirpath = downloadFileDir + "\\" + item.origin_order_lineno.Substring(item.origin_order_lineno.Length - 3) + "-" + item.product_name;
                                var originOldPathExt = originOldPath + "." + item.file_ext;
                                var originNewPathExt = finedirpath + "\\" + item.file_name + "." + item.file_ext;
                                // Items whose paths resolve outside PCDir are skipped one by one;
                                // the loop carries on with the rest.
                                if (!IsInsidePCDir(finedirpath) || !IsInsidePCDir(originOldPathExt) || !IsInsidePCDir(originNewPathExt)) continue;
                                if (!Directory.Exists(finedirpath)) Directory.CreateDirectory(finedirpath);
                                // An existing target is never overwritten, and a missing source is
                                // skipped without error.
                                if (!System.IO.File.Exists(originNewPathExt))
                                {
                                    if (System.IO.File.Exists(originOldPathExt))
                                    {
                                        System.IO.File.Copy(originOldPathExt, originNewPathExt);
                                    }
                                }
                            }
                        }
                    }
                }

            }, cPhotos.order_num + " 原图");
        }

        /// <summary>
        /// Uploads with no finished-image list. A non-empty return value is treated as an error
        /// path and shown through ShowMsg. If UploadPath throws, the exception is only logged and
        /// the row is kept.
        /// </summary>
        public void zduploadingConsumer(string jsonObj, string guid, bool isContinue = false)
        {
            var endInfo = JsonConvert.DeserializeObject<Model.EndInfoModel>(jsonObj);
            UploadItemChange(() =>
            {
                try
                {
                    var filepath = _uploadFile.UploadPath(endInfo, null, isContinue);

                    if (!string.IsNullOrEmpty(filepath))
                    {
                        ShowMsg?.Invoke(filepath, "转档图上传错误");
                    }
                    SQLite.OrderScheduleDal.DelUploadQueue(guid);

                }
                catch (Exception e)
                {
                    RedisHelper.Common.CloudLog("转档图上传异常：" + e.Message + " --- " + e.InnerException?.Message);
                }
            }, endInfo.order_num + " 转档图");
        }

        /// <summary>
        /// Gets the expected image count once, then retries the download every 5 seconds up to 180
        /// times, which is at most about 15 minutes. The row is deleted whether or not an attempt
        /// succeeded.
        /// </summary>
        private void chuxiudownloadConsumer(string jsonObj, string guid, bool isContinue = false)
        {
            var galsavanInfo = JsonConvert.DeserializeObject<Model.GalsavanInfo>(jsonObj);
            DownloadItemChange(() =>
            {
                DownloadGalsavan downloadFile = new DownloadGalsavan(ConfigManager.ApiServerAdress);
                int imgNum = downloadFile.GetGalsavanCount(galsavanInfo.order_num);
                bool notfindimg = true;
                int count = 0;
                while (notfindimg && count < 180)
                {
                    var r = downloadFile.DownloadImg(galsavanInfo.order_num, galsavanInfo.origin_order_num, galsavanInfo.customer_name, imgNum);
                    if (r)
                    {
                        notfindimg = false;
                        break;
                    }
                    Task.Delay(5000).Wait();
                    count++;
                }
                SQLite.OrderScheduleDal.DelUploadQueue(guid);

            }, galsavanInfo.order_num + " 初修图");
        }

        /// <summary>
        /// Each finished-image entry receives EndInfo's image list before upload; a null
        /// FinishedInfos list skips that step. As in zduploadingConsumer, an exception is only
        /// logged and leaves the row in place.
        /// </summary>
        private void jingxiuuploadConsumer(string jsonObj, string guid, bool isContinue = false)
        {
            var xiuInfo = JsonConvert.DeserializeObject<Model.JingXiuInfo>(jsonObj);
            UploadItemChange(() =>
            {
                try
                {
                    xiuInfo.FinishedInfos?.ForEach(m =>
                    {
                        m.orderImages = xiuInfo.EndInfo.orderImages;
                    });
                    var filepath = _uploadFile.UploadPath(xiuInfo.EndInfo, xiuInfo.FinishedInfos, isContinue);
                    if (!string.IsNullOrEmpty(filepath))
                    {
                        ShowMsg?.Invoke(filepath, "精修图上传错误");
                    }
                    SQLite.OrderScheduleDal.DelUploadQueue(guid);

                }
                catch (Exception e)
                {
                    RedisHelper.Common.CloudLog("精修图上传异常：" + e.Message + " --- " + e.InnerException?.Message);
                }
            }, xiuInfo.EndInfo.order_num + " 精修图");
        }

        /// <summary>
        /// A single download call, after which the row is deleted.
        /// </summary>
        private void jingxiudownloadConsumer(string jsonObj, string guid, bool isContinue = false)
        {
            var finishedInfoModel = JsonConvert.DeserializeObject<Model.GetTaskFinishedInfoModel>(jsonObj);
            DownloadItemChange(() =>
            {
                DownloadJingxiu downloadFile = new DownloadJingxiu(ConfigManager.ApiServerAdress);
                downloadFile.DownloadImg(finishedInfoModel.order_num, finishedInfoModel.origin_order_num, finishedInfoModel.order_state);
                SQLite.OrderScheduleDal.DelUploadQueue(guid);
            }, finishedInfoModel.order_num + " 精修图");
        }

        /// <summary>
        /// Only the first element of the list is used. A null or empty list leaves a blank model,
        /// so the download runs with default field values.
        /// </summary>
        private void plateImgDownloadConsumer(string jsonObj, string guid, bool isContinue = false)
        {
            var plateToFineModelList = JsonConvert.DeserializeObject<List<Model.GetTaskFinishedInfoModel>>(jsonObj);//数据拿到了
            var finishedInfoModel = new Model.GetTaskFinishedInfoModel();
            if (plateToFineModelList != null && plateToFineModelList.Count > 0)
            {
                finishedInfoModel = plateToFineModelList[0];
            }
            DownloadItemChange(() =>
            {
                DownloadJingxiu downloadFile = new DownloadJingxiu(ConfigManager.ApiServerAdress);
                downloadFile.PlateToDownloadImg(finishedInfoModel.order_num, finishedInfoModel.origin_order_num, finishedInfoModel.plateToFineImages);
                SQLite.OrderScheduleDal.DelUploadQueue(guid);
            }, finishedInfoModel.order_num + " 精修图");
        }

        /// <summary>
        /// Converts a web-page request into the same model that originConsumer uses and downloads
        /// it with DownloadFile under its own label. No folder preparation or plate sorting
        /// follows.
        /// </summary>
        private void webPageDownloadConsumer(string jsonObj, string guid, bool isContinue = false)
        {
            var webPageData = JsonConvert.DeserializeObject<Model.WebPageDownloadModel>(jsonObj);
            var cPhotos = new Model.BeginInfoModel()
            {
                customer_name = webPageData.customerName,
                order_num = webPageData.orderNum,
            };
            // Only imageType 1 to 4 set the procedure; any other value leaves procedure_value at
            // its default.
            if (webPageData.imageType == 1)
                cPhotos.procedure_value = Enum.ProcedureValueEnum.转档;
            if (webPageData.imageType == 2)
                cPhotos.procedure_value = Enum.ProcedureValueEnum.精修;
            if (webPageData.imageType == 3)
                cPhotos.procedure_value = Enum.ProcedureValueEnum.审核;
            if (webPageData.imageType == 4)
                cPhotos.procedure_value = Enum.ProcedureValueEnum.套版设计;

            cPhotos.originImages = new List<Model.OriginImageInfo>();
            // Names are stored without extension, so "p01.jpg" becomes "p01", and the URL goes
            // into file_path.
            var downloadImages = webPageData.downloadImages.Select(x => new Model.OriginImageInfo()
            {
                file_name = System.IO.Path.GetFileNameWithoutExtension(x.downloadFileName),
                file_path = x.downloadFileUrl
            });
            cPhotos.originImages.AddRange(downloadImages);

            DownloadItemChange(() =>
            {
                DownloadFile downloadFile = new DownloadFile(cPhotos);
                downloadFile.Download("网页端的下载", true);
                SQLite.OrderScheduleDal.DelUploadQueue(guid);
            }, cPhotos.order_num + " 网页端的下载");
        }
        #endregion
    }
}
