/*
 * Reads this retoucher's download assignments from a Redis list and pulls each assignment's images
 * from FTP into a local working folder. It then publishes a PCCopyFileFinish message and clears
 * the matching upload folder. ImageDownUpload handles assignments one at a time: each FTP batch
 * runs on a pool thread but is waited on before the Redis publish, so orders never overlap.
 * JobProc runs one pass and reports through JobDone.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using RedisHelper;
using System.Threading.Tasks;
using FluentFTP;
using PCJobs.Model;
using Newtonsoft.Json;
using PCJobs.Enum;
using Exceptionless;
using FileInfo = System.IO.FileInfo;

namespace PCJobs
{
    public class DownLoadJob: IJob
    {
        private readonly IFtpClientHelper ftpClient;
        public DownLoadJob(IFtpClientHelper ftpClientHelper)
        {
            // The same helper is used for every file of every pass; the job opens no FTP
            // connection of its own.
            ftpClient = ftpClientHelper;
        }

        #region IJob
        /// <summary>
        /// 完成事件
        /// </summary>
        public event JobDoneHandler JobDone;
        /// <summary>
        /// 工作名称
        /// </summary>
        public string JobName => "任务下载";
        /// <summary>
        /// 是否只运行一次
        /// </summary>
        public bool RunOnce => false;

        /// <summary>
        /// 开始作业
        /// </summary>
        public string JobProc()
        {
            // ImageDownUpload catches all its own exceptions, so JobDone always reports success
            // and the method always returns an empty string, even when files failed.
            ImageDownUpload();
            JobDone?.Invoke(JobName, true, "下载成功");
            return string.Empty;
        }
        /// <summary>
        /// 下载源文件，移动样片过去
        /// </summary>
        public void ImageDownUpload()
        {
            try
            {
                if (!Directory.Exists(ConfigManager.PCDir))
                {
                    Directory.CreateDirectory(ConfigManager.PCDir);
                }
                RedisHelper.RedisServer rs1 = new RedisHelper.RedisServer(1, ConfigManager.redis_server_addr);
                // Assignments come from the list keyed by the retoucher ID on this connection,
                // which also carries the finish message published below.
                List<AssignRdModel> assignModels = rs1.ListRange<AssignRdModel>(ConfigManager.RetoucherID, 100);
                // A null result stops the pass; an empty list simply skips the loop, with nothing
                // logged.
                if (assignModels == null)
                {
                    RedisHelper.Common.DownloadJobWriteLog("下载图片进程 获取到的数据为空，已返回。");
                    return;
                }
                if (assignModels.Count > 0)
                {
                    RedisHelper.Common.DownloadJobWriteLog("开始进入下载图片进程");
                    ExceptionlessClient.Default.SubmitLog("开始进入下载图片进程");
                }

                foreach (var task in assignModels)
                {
                    string order_num = task.OrderNum;
                    List<string> pathList = task.ImagePath;
                    string customername = task.CustomerName;
                    // Example: customer "abc" gives suffix "_abc", so order 1001 downloads to
                    // PCDir\1001_abc\文件下载\ plus the dnpairs entry for its procedure; a blank name
                    // gives PCDir\1001\文件下载\ instead.
                    string customerfolder = string.IsNullOrWhiteSpace(customername) ? "" : "_" + customername;
                    ProcedureValueEnum procedureValue = task.ProcSatus;
                    //任务写入工作目录
                    string orderFloder = ConfigManager.PCDir + "\\" + order_num + "\\";
                    string localFloder = "";
                    bool isOrderFloder = false;
                    // A folder named only by the order number takes precedence: it switches the
                    // download target to its 待修图 subfolder and, further down, the upload folder to
                    // its 成品 subfolder.
                    if (Directory.Exists(orderFloder))
                    {
                        localFloder = orderFloder + "待修图\\";
                        isOrderFloder = true;
                    }
                    else
                    {
                        localFloder = ConfigManager.PCDir + "\\" + order_num + customerfolder + "\\文件下载\\" + DownloadFloderPath.dnpairs[(int)procedureValue];
                    }
                    RedisHelper.Common.DeleteFolder(localFloder);

                    // Completion is published below only after this download has ended, so the
                    // finish message goes out once the files are on disk.
                    Task.Run(() =>
                    {
                        int count = 0;
                        // A null ImagePath throws here; Wait rethrows it wrapped in an
                        // AggregateException, the outer catch takes it, and the rest of the
                        // assignments in this pass are skipped.
                        foreach (var path in pathList)
                        {
                            try
                            {
                                // Only the file name of the remote path is kept, so two remote
                                // files with the same name in different folders land on the same
                                // local path.
                                string fileName = Path.GetFileName(path);
                                string localPath = Path.Combine(localFloder, fileName);
                                FtpStatus downloadStatus = ftpClient.DownloadFile(localPath, path);
                                if (downloadStatus == FtpStatus.Success)
                                {
                                    count++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing file is logged with the running count, and the loop
                                // moves on to the next path.
                                RedisHelper.Common.DownloadJobWriteLog("从FTP下载图片到PC端待修图失败：" + ex.Message + " +++ " + ex.InnerException?.Message + " +++ " + ex.StackTrace + "，待复制数目：" + pathList.Count.ToString() + "实际复制数目" + count.ToString());
                            }
                        }
                        // Only a full count is logged as complete; a shortfall is logged and sent
                        // to Exceptionless, but the finish message below is still published.
                        if (count == pathList.Count)
                            RedisHelper.Common.DownloadJobWriteLog(string.Format("{0}从FTP下载完成,共{1}张图片", order_num, count));
                        else
                        {
                            RedisHelper.Common.DownloadJobWriteLog("复制图片到PC端待修图失败，待复制数目：" + pathList.Count.ToString() + "实际复制数目" + count.ToString());
                            ExceptionlessClient.Default.SubmitLog("复制图片到PC端待修图失败，待复制数目：" + pathList.Count.ToString() + "实际复制数目" + count.ToString());
                        }
                    }).Wait();
                    // An empty path list gives null here, which the concatenation logs as an empty
                    // path.
                    string fpath = pathList.FirstOrDefault();
                    RedisHelper.Common.DownloadJobWriteLog("订单号：" + order_num + "私有云待修图路径：" + fpath);
                    ExceptionlessClient.Default.SubmitLog("订单号：" + order_num + "私有云待修图路径：" + fpath);

                    var subscribe = new AssignSubscribeModel
                    {
                        OrderNum = order_num,
                        ProcSatus = procedureValue,
                        RetoucherID = ConfigManager.RetoucherID,
                        CustomerName = customername
                    };
                    var jsonStr = JsonConvert.SerializeObject(subscribe);
                    rs1.Publish("PCCopyFileFinish", jsonStr);
                    RedisHelper.Common.DownloadJobWriteLog("文件下载信息" + jsonStr + "：发布成功");
                    ExceptionlessClient.Default.SubmitLog("文件下载信息" + jsonStr + "：发布成功");
                    //修图员重启进程的时候首先删除上次操作遗留的文件
                    string upLocalFloder = ConfigManager.PCDir + "\\" + order_num + customerfolder + "\\文件上传\\" + UploadFloderPath.uppairs[(int)procedureValue];
                    if (isOrderFloder)
                    {
                        upLocalFloder = orderFloder + "成品\\";
                    }
                    RedisHelper.Common.DeleteFolder(upLocalFloder);
                }

            }
            catch (Exception ex)
            {
                // Any exception not caught per file ends the pass here, and the remaining
                // assignments are not handled in this run.
                RedisHelper.Common.CloudLog("文件下载异常", ex);
                ExceptionlessClient.Default.SubmitLog("文件下载异常" + ex);
            }
        }
        #endregion
    }
}
