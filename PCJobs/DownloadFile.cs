/*
 * Downloads an order's images into a folder tree under ConfigManager.PCDir and tracks per-file
 * state in a SQLite queue and progress in an in-memory grid. Download runs DownloadImage once,
 * then retries only the failed images up to five times, ten seconds apart. DownloadImage builds
 * and checks the download and upload folders, records or reloads per-file state through
 * DownFileQueueDal, and queues one task per remaining image through Common.MultiTaskExcute before
 * waiting for all of them. Each task calls DownloadData, which tries HttpClient first and falls
 * back to the shared static RestClientHelper with the scheme switched to http.
 */
using BRARENEX.Framework.FileServerWebHelper;
using Newtonsoft.Json;
using PCJobs.Enum;
using PCJobs.Model;
using PCJobs.SQLite;
using RedisHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PCJobs
{
    public class DownloadFile
    {
        /// <summary>
        /// Shared by every instance and created by the first constructor call. The static
        /// DownloadData uses it in its fallback path, so an instance must exist before that path
        /// can run.
        /// </summary>
        private static RestClientHelper clientHelper;
        /// <summary>
        /// Order data read by both download methods: number, customer name, procedure value,
        /// automatic flag and image list.
        /// </summary>
        private BeginInfoModel orders;
        public DownloadFile(BeginInfoModel porders)
        {
            orders = porders;
            if (clientHelper == null)
                clientHelper = new RestClientHelper("http://203.0.113.10");
        }
        /// <summary>
        /// 下载看图数据
        /// </summary>
        /// <param name="saveFloder">初修或者精修保存目录</param>
        /// <param name="isDelAll">是否全部删除文件</param>
        public void Download(string saveFloder, bool isDelAll)
        {
            try
            {
                List<OriginImageInfo> fail = new List<OriginImageInfo>();
                string orderNo = orders.order_num;
                // isRemake is false, so DownloadImage makes no inner 15-second retry here. The
                // retrying is done by the loop below instead.
                var flag = DownloadImage(orderNo, orders.originImages, out fail, saveFloder, isRemake: false, isDelAll: isDelAll);
                if (flag)
                {
                }
                else
                {
                    Common.DownloadLog("下载外部订单号" + orderNo + "的图片 下载失败：" + string.Join<OriginImageInfo>(",",fail));
                    // A false result with no failed items occurs, for example, when the image list
                    // was empty, because DownloadImage returns false at once for zero images;
                    // there is nothing to retry.
                    if (fail.Count == 0)
                        return;
                    bool isTryDown = true;
                    int trloop = 0;
                    while (isTryDown)
                    {
                        // Waits ten seconds before each attempt. With the five-attempt cap below,
                        // an order that keeps failing blocks this call for about fifty seconds
                        // plus download time.
                        Task.Delay(10000).Wait();
                        trloop++;
                        // The current fail list is read as the input before the out argument
                        // replaces it with a new list, so each pass retries just what the previous
                        // pass left failed.
                        flag  = DownloadImage(orderNo, fail, out fail, saveFloder, isRemake: false, isDelAll: isDelAll); 
                        Common.DownloadLog($"外部订单号{orderNo}下载失败的图片 定时重试 第{trloop}次：" + string.Join<OriginImageInfo>(",", fail));
                        if (flag)
                        {
                            isTryDown = false;
                            break;
                        }
                        // After the fifth retry the loop stops whatever the result; if images are
                        // still failing, only the warning log is written.
                        if (trloop == 5)
                        {
                            if (!flag)
                            {
                                Common.DownloadLog($@"
请注意！注意！注意！       注意！注意！注意！          注意！注意！注意！
请注意！注意！注意！       注意！注意！注意！          注意！注意！注意！
{ orderNo} 订单有{saveFloder}图片下载失败{fail.Count}张，此订单已经暂停流转，请检查日志维护正确后，重新下发。
下载失败的图片 ：" + string.Join<OriginImageInfo>(",", fail));
                            }
                            isTryDown = false;
                            break;
                        }
                    }
                   
                }
            }
            catch (Exception ex)
            {
                // Exceptions from DownloadImage, such as a failed path check, end here and are
                // only logged.
                Common.DownloadLog("下载订单" + orders.order_num + "异常：" + ex.Message + "---" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 下载看图资料
        /// isRemake=true 失败会再下载一遍
        /// </summary>
        /// <param name="saveFloder">初修或者精修保存目录</param>
        /// <param name="isDelAll">是否全部删除文件</param>
        private bool DownloadImage(string orderNo, List<OriginImageInfo> imageAdresList, out List<OriginImageInfo> failDnList, string saveFloder, bool isRemake = true, bool isDelAll = true)
        {
            // totalcount is taken before the list is filtered against the queue, so progress rows
            // use the full image count as their total.
            var totalcount = imageAdresList.Count;  //图片数量
            Common.DownloadLog($"需要下载的图片{totalcount}张：" + JsonConvert.SerializeObject(imageAdresList));
            Common.GalsavanImgDLWriteLog($"{orderNo} 订单{saveFloder}图片下载开始，共要下载{totalcount}张");
            bool Success = false;
            failDnList = new List<OriginImageInfo>();
            // An empty list returns false with an empty failure list.
            if (totalcount == 0) return Success;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var order_num = orders.order_num;
            var customName = orders.customer_name;
            // A blank customer name adds no suffix; otherwise folders are named order_customer,
            // e.g. order A1 and customer X give A1_X.
            string customPath = string.IsNullOrWhiteSpace(customName) ? "" : "_" + customName;
            var procedure_value = orders.procedure_value;
            string DnLocalFolderPath= ConfigManager.PCDir + "\\" + order_num  + "\\";
            string path = "";
            var isOrderFloder = false;
            // An existing PCDir\order\ folder (without the customer suffix) switches to that
            // layout: images go to its 待修图 subfolder and results to 成品. Otherwise the 文件下载/文件上传
            // tree is used.
            if (Directory.Exists(DnLocalFolderPath))
            {
                path = DnLocalFolderPath + "待修图\\";
                isOrderFloder = true;
            }
            else
            {
                // An is_automatic value of 2 downloads into the folder for the 下载原图文件 entry. Any
                // other value picks the folder by procedure_value, which must be a valid index
                // into dnpairs.
                if (orders.is_automatic == 2)
                {
                    path = ConfigManager.PCDir + "\\" + order_num + customPath + "\\文件下载\\" + DownloadFloderPath.dnpairs[(int)DownloadFloderPathEnum.下载原图文件];
                }
                else
                {
                    path = ConfigManager.PCDir + "\\" + order_num + customPath + "\\文件下载\\" + DownloadFloderPath.dnpairs[(int)procedure_value];
                }
            }
            string upload_url = ConfigManager.PCDir + "\\" + order_num + customPath + "\\文件上传\\" + UploadFloderPath.uppairs[(int)procedure_value];
            if (isOrderFloder)
            {
                upload_url = DnLocalFolderPath + "成品\\";
            }
            string pcRoot = ConfigManager.PCDir + "\\";
            // Both folders are resolved to full paths and must stay under PCDir. An order number
            // or customer name whose .. segments escape PCDir throws before any folder is created.
            if (!IsUnderFolder(path, pcRoot) || !IsUnderFolder(upload_url, pcRoot))
            {
                throw new InvalidOperationException("订单路径不在工作目录内：" + path + " | " + upload_url);
            }
            Common.DownloadLog("检查创建下载路径：" + path);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            //创建上传路径
            Common.DownloadLog("检查创建上传路径：" + upload_url);
            if (!Directory.Exists(upload_url))
            {
                Directory.CreateDirectory(upload_url);
            }
            // For the 精修 procedure the 审核 upload folder is created as well, alongside the
            // procedure's own upload folder.
            if (procedure_value == ProcedureValueEnum.精修)
            {
                string upload_revise_url = ConfigManager.PCDir + "\\" + order_num + customPath + "\\文件上传\\" + UploadFloderPath.uppairs[(int)ProcedureValueEnum.审核];
                if (!Directory.Exists(upload_revise_url))
                {
                    Directory.CreateDirectory(upload_revise_url);
                }
            }

            //统计下载数
            int existCount = 0;
            // databesePath is only logged; the queue itself is reached through DownFileQueueDal.
            string databesePath = AppDomain.CurrentDomain.BaseDirectory + "\\PCNetStationDB.sqlite";
            Common.DownloadLog("本地数据库路径：" + databesePath);
            // On the first run for this order, every image gets a queue row with DownloadState 0
            // and a 1-based sequence number in ProcedureValue. A download progress row starting at
            // 0 of the image count is also added.
            if (!DownFileQueueDal.ExistRow(order_num))
            {
                //存到本地数据库
                Common.DownloadLog("下载读取本地数据库sqllite：" + order_num);
                List<tbDownFileQueue> upload_queues = new List<tbDownFileQueue>();
                var idx = 0;
                foreach (var m in imageAdresList)
                {
                    idx++;
                    var downpath = m?.file_path;
                    upload_queues.Add(new tbDownFileQueue()
                    {
                        FileName = Path.GetFileName(downpath),
                        DownLoacalPath = downpath,
                        DownloadState = 0,
                        ImagePath = downpath,
                        OrderNum = order_num,
                        ProcedureValue = idx
                    });
                }
                DownFileQueueDal.InsertScheduleDetail(upload_queues);
                Common.DownloadLog("添加订单实时下载进度：" + order_num);
                TaskScheTableHandler.AddGridData(2, new TaskScheduleModel()
                {
                    imageSchedule = 0,
                    ImageTotal = idx,
                    orderNum = order_num,
                    customName = customName
                });
            }
            else
            {
                // When the order is already queued, rows fetched with state 1 count as already
                // downloaded and are removed from the work list by file name. For example, 10
                // images with 4 such rows leave existCount 4 and 6 images to fetch.
                List<tbDownFileQueue> listdata = DownFileQueueDal.GetUploadQueues(order_num, 1);
                existCount = listdata.Count;
                Common.DownloadLog("获取订单" + order_num + "已经下载的进度");
                var outEnd = imageAdresList.Where(m => listdata.ConvertAll(x => x.FileName).Contains(Path.GetFileName(m.file_path))).ToList();
                imageAdresList = imageAdresList.Except(outEnd).ToList();//重新计算需要下载的文件列表
            }

            // count is shared by the download tasks and changed only through Interlocked. The
            // progress shown is count plus existCount.
            int count = 0;
            //开始下载
            int imageSchedule = count + existCount;
            Common.DownloadLog("获取订单" + order_num + " 开始真正下载");
            List<Task> tsks = new List<Task>();
            // The failure list is copied to a local because a lambda cannot capture an out
            // parameter. It is locked on each add because tasks add to it concurrently.
            var failed = failDnList;
            foreach (var item in imageAdresList)
            {
                var path2 = item?.file_path;
                // Items with no file path are skipped: they are not downloaded, counted or added
                // to the failure list.
                if (string.IsNullOrWhiteSpace(path2))
                {
                    continue;
                }
                var upload_url2 = "";
                var ext = Path.GetExtension(path2);
                try
                {
                    // The local name is the item's file_name plus the extension of its remote
                    // path, e.g. file_name 001 and path .../a.jpg give 001.jpg. The check below
                    // keeps that name from resolving outside the download folder.
                    upload_url2 = path + "\\" + item.file_name + ext;
                    if (!IsUnderFolder(upload_url2, path))
                    {
                        throw new InvalidOperationException("文件路径不在下载目录内：" + upload_url2);
                    }
                    if (File.Exists(upload_url2))
                    {
                        // For the 原图 and 初修图 folders, an existing file counts as done and is
                        // marked downloaded without fetching. For any other saveFloder it is
                        // deleted and fetched again.
                        if(saveFloder == "原图" || saveFloder == "初修图")
                        {
                            Interlocked.Increment(ref count);
                            DownFileQueueDal.UpdateDownloadState(order_num, Path.GetFileName(path2));//更新数据状态为已下载
                            imageSchedule = count + existCount;
                            TaskScheTableHandler.UpdateGridData(2, new TaskScheduleModel()
                            {
                                imageSchedule = imageSchedule,
                                orderNum = order_num,
                                ImageTotal = totalcount,
                                customName=customName
                            });

                            Common.DownloadLog("订单" + order_num + " " + saveFloder + " : " + upload_url2 + " 已经存在，跳过 ");
                            continue;
                        }
                        else
                        {
                            //如果已经存在的话，删除重新下载
                            File.Delete(upload_url2);
                            Common.DownloadLog(" 图片重复，已经存在 已经删除：" + imageAdresList.Count + "/" + imageSchedule + "-----" + upload_url2);
                        }
                    }
                    //多线程下载
                    Common.MultiTaskExcute(tsks, 5, () =>
                     {
                         Common.GalsavanImgDLWriteLog(path2 + "  " + saveFloder + "图片下载开始");
                         // DownloadData logs its own errors instead of throwing; a failed
                         // download goes to the failure list and is neither counted nor marked
                         // downloaded.
                         if (!DownloadData(path2, upload_url2))
                         {
                             lock (failed) failed.Add(item);
                             return;
                         }
                         Interlocked.Increment(ref count);
                         Common.GalsavanImgDLWriteLog(path2 + "  " + saveFloder + "图片下载结束");
                         Common.DownloadLog(orderNo + "下载成功：" + imageAdresList.Count + "/" + imageSchedule + "-----" + path2);
                         DownFileQueueDal.UpdateDownloadState(order_num, Path.GetFileName(path2));//更新数据状态为已下载
                         imageSchedule = count + existCount;
                         Common.DownloadLog(string.Format("获取订单{0}下载的进度 {1}", order_num, imageSchedule));
                         TaskScheTableHandler.UpdateGridData(2, new TaskScheduleModel()
                         {
                             imageSchedule = imageSchedule,
                             orderNum = order_num,
                             ImageTotal = totalcount,
                             customName=customName
                         });
                     });
                }
                catch (System.Exception ex)
                {
                    // Exceptions thrown while preparing an item, such as the path check, deleting
                    // an existing file or queuing the task, record it as failed; the loop then
                    // goes on to the next image.
                    Common.DownloadLog(orderNo + "下载失败：" + imageAdresList.Count + "/" + imageSchedule + "-----" + path2 + "----错误：" + ex.Message);
                    lock (failed) failed.Add(item);
                }
            }
            Task.WaitAll(tsks.ToArray());
            // Success needs every image left after queue filtering to have been skipped as
            // existing or downloaded in this pass. On success the queue rows are deleted, so a
            // later call starts with a fresh queue.
            if (count == imageAdresList.Count)
            {

                Success = true;
                sw.Stop();
                Common.GalsavanImgDLWriteLog(string.Format("{0} 订单{1}图片下载结束，共{2}张，总共用时{3}（毫秒）", orderNo, saveFloder, count, sw.ElapsedMilliseconds));
                //删除队列数据
                DownFileQueueDal.DelScheduleDetail(order_num);
            }
            else
            {
                // failCount is taken before the retry, so the log below reports first-pass
                // failures even if the retry recovers them.
                int failCount = failDnList.Count;
                // With isRemake, the failures get one more pass after 15 seconds. That recursive
                // call passes isRemake false, so retries nest only one level deep, and its result
                // becomes this call's result.
                if (isRemake)
                {
                    Task.Delay(15000).Wait();
                    if (failDnList.Count > 0)
                    {
                        Common.DownloadLog(orderNo + "下载失败重试开始：" + failDnList.Count + "张");
                        List<OriginImageInfo> failDnList1 = new List<OriginImageInfo>();
                        Success= DownloadImage(orderNo, failDnList, out failDnList1, saveFloder, false, isDelAll);
                        failDnList = failDnList1;
                        Common.DownloadLog(orderNo + "下载失败重试结束。");
                    }
                }
                // The stopwatch is stopped only on the success branch, so it is still running
                // whenever this branch is reached.
                if (sw.IsRunning)
                {
                    sw.Stop();
                    Common.GalsavanImgDLWriteLog(string.Format("{0} 订单{1}图片下载结束（有失败{2}张），共{3}张，总共用时{4}（毫秒）", orderNo, saveFloder, failCount, count, sw.ElapsedMilliseconds));

                }
            }
            Common.DownloadLog(orderNo + "下载完成");
            return Success;
        }

        private static bool IsUnderFolder(string candidate, string folder)
        {
            // The trimmed folder gets one separator appended so that a sibling with the same
            // prefix does not match, e.g. C:\PC\ does not accept C:\PC2\a. GetFullPath resolves .
            // and .. segments before the ordinal, case-insensitive prefix test.
            string baseDir = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(candidate);
            return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 下载数据
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="savePath">保存路径</param>
        /// <returns>whether the image was saved</returns>
        private static bool DownloadData(string path, string savePath)
        {
            try
            {
                // A new HttpClient with a 300-second timeout is created for each image. GetAsync
                // with its default option reads the whole response before .Result returns.
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(300);
                    var response = client.GetAsync(path).Result;
                    // A non-success status writes nothing and does not throw, so no fallback
                    // download runs and the image counts as failed.
                    if (response.IsSuccessStatusCode)
                    {
                        // Create truncates an existing file, so no old bytes are left at the end.
                        using (FileStream file = new FileStream(savePath, FileMode.Create))
                        {
                            var stream = response.Content.ReadAsStreamAsync().Result;
                            stream.CopyTo(file);
                        }
                    }
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                Common.DownloadLog(path + "下载报错：" + ex.Message +" ，改成http重试下载。");
                try
                {
                    if (path.StartsWith("https", StringComparison.CurrentCultureIgnoreCase))
                    {
                        path = "http" + path.Substring(5);
                    }
                    clientHelper.DownloadData(path, savePath);
                    // The fallback counts as success whenever clientHelper.DownloadData returns
                    // without throwing.
                    return true;
                }
                catch (Exception ex2)
                {
                    Common.DownloadLog(path + "http重试下载报错：" + ex2.Message + " --- " + ex2.StackTrace);
                    return false;
                }
                
            }
        }
    }
}
