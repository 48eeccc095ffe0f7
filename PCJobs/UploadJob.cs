/*
 * Scans the local work directory for order folders and checks each against the single record
 * queued for it in Redis. It validates the folder's image count and names against the order's
 * image list. On a mismatch it drops the Redis key and publishes PCUploadError; otherwise it picks
 * an FTP path by procedure and uploads through FtpUploadFile. FtpUploadFile publishes a running
 * count per uploaded file, and the caller then publishes PCUploadStart with the uploaded paths. A
 * static busy map keeps one order from uploading twice at once, and JobProc returns the pass's
 * error message.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using RedisHelper;
using FluentFTP;
using RestSharp;
using Newtonsoft.Json;
using PCJobs.Enum;
using PCJobs.Model;
using System.Net.Http;
using Exceptionless;

namespace PCJobs
{
    public class UploadJob: IJob
    {
        /// <summary>
        /// Injected helper used for every upload in FtpUploadFile.
        /// </summary>
        private readonly IFtpClientHelper ftpClient;
        /// <summary>
        /// 自动派单队列
        /// </summary>
        private RedisHelper.RedisServer rs2 = new RedisHelper.RedisServer(2, ConfigManager.redis_server_addr);
        /// <summary>
        /// 状态队列
        /// </summary>
        private RedisHelper.RedisServer rs1 = new RedisHelper.RedisServer(1, ConfigManager.redis_server_addr);
        /// <summary>
        /// 上传半成品忙碌状态 防止重复上传
        /// </summary>
        private static Dictionary<string, int> busyFlag = new Dictionary<string, int>();

        public UploadJob(IFtpClientHelper ftpClientHelper)
        {
            ftpClient = ftpClientHelper;
        }

        #region IJob
        /// <summary>
        /// 工作名称
        /// </summary>
        public string JobName => "成品上传";
        /// <summary>
        /// 完成事件
        /// </summary>
        public event JobDoneHandler JobDone;
        /// <summary>
        /// 是否只运行一次
        /// </summary>
        public bool RunOnce => false;
        #endregion


        #region 半成品图像上传 任务1
        /// <summary>
        /// 遍历指定目录下的待上传的半成品图像
        /// </summary>
        public string SemiFinishedImageUpload()
        {
           // Only the last error set in a pass is returned: a later failing order overwrites an
           // earlier order's message, and successful orders leave it unchanged.
           var message = "";
           // Holds the order being processed, so the catch blocks can name it and clear its busy
           // flag.
           string currOrderNum = "";
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(ConfigManager.PCDir);
                // With no work directory there is nothing to upload, and the message stays empty.
                if (!dirInfo.Exists)
                    return message;

                DirectoryInfo[] orders = dirInfo.GetDirectories();

                foreach (DirectoryInfo order in orders)
                {
                  // An order that throws is logged and returned in the message, and the remaining
                  // orders of the pass still run.
                  try
                  {
                    string dirName = order.Name;

                    // Only the part before the first underscore is the order number; example:
                    // folder "1001_abc" gives 1001, while the paths below still use the full
                    // folder name.
                    string order_num = dirName.Contains("_") ? dirName.Split('_')[0] : dirName;
                    currOrderNum = order_num;
                    // busyFlag is static and shared by all UploadJob instances, so an order
                    // flagged by another pass that is still running is skipped here.
                    if (busyFlag.ContainsKey(order_num))
                    {
                            RedisHelper.Common.UploadJobWriteLog($"订单号:{order_num}半成品上传中...");
                        continue;
                    }
                    // An order proceeds only with exactly one record in the rs2 list keyed by its
                    // number; none or several means it is skipped.
                    List<PartiallyProductModel> productModels = rs2.ListRange<PartiallyProductModel>(order_num, 10);
                    if (productModels == null || productModels.Count != 1)
                        continue;
                        RedisHelper.Common.UploadJobWriteLog($"订单号:{order_num}开始半成品上传进程");
                    Exceptionless.ExceptionlessClient.Default.SubmitLog($"订单号:{order_num}开始半成品上传进程");
                    PartiallyProductModel productModel = productModels[0];
                    // Records assigned to another retoucher are left alone.
                    if (productModel.retoucher_id != ConfigManager.RetoucherID)
                        continue;
                    // A record that already carries image paths is not uploaded again by this
                    // pass.
                    if (productModel.ImagePath == null || productModel.ImagePath.Count == 0)
                    {

                        ProcedureValueEnum procedureValue = productModel.ProcedureSatus;

                        // This is the same 文件上传 folder that DownLoadJob clears when no plain
                        // order-number folder exists.
                        string localFloder = ConfigManager.PCDir + "\\" + dirName +
                                             "\\文件上传\\" + UploadFloderPath.uppairs[(int)procedureValue];

                        DirectoryInfo dirfolder = new DirectoryInfo(localFloder);
                        if (!dirfolder.Exists)
                        {
                                RedisHelper.Common.UploadJobWriteLog($"成品文件夹：{localFloder}不存在");
                            Exceptionless.ExceptionlessClient.Default.SubmitLog($"成品文件夹：{localFloder}不存在");
                            continue;
                        }
                        //返回localFloder下的所有文件的完整路径
                        List<string> fullPath = Directory.EnumerateFiles(localFloder).ToList();

                        //选取图片文件
                        List<string> fileNameArr = fullPath.Where((m) => RedisHelper.Common.IsImageFile(m)).ToList().ConvertAll(m => Path.GetFileNameWithoutExtension(m));

                        int finishedImageCount = fileNameArr.Count;

                        var orderImages = productModel.orderImages;
                        if (orderImages == null)
                            continue;
                        // Only 转档 and 精修 need at least as many finished images as order images;
                        // example: 8 finished against 10 order images fails, and the key is
                        // deleted, so the order is skipped until a record is queued again.
                        if (procedureValue == ProcedureValueEnum.转档 || procedureValue == ProcedureValueEnum.精修)
                        {
                            if (finishedImageCount < orderImages?.Count)
                            {
                                rs2.KeyDelete(order_num, true).Wait();
                                    message = string.Format(
                                        "{0} 订单提交失败,提交{1}图片的数量为{2} 少于订单图片数量{3}，请补足后重试 ", dirName,
                                        procedureValue.ToString(), finishedImageCount, orderImages.Count);
                                PartiallySubscribeModel model = new PartiallySubscribeModel()
                                {
                                    ProcedureSatus = procedureValue,
                                    ImagePath = fullPath,
                                    OrderNum = order_num,
                                    retoucher_id = ConfigManager.RetoucherID
                                };
                                string msg = JsonConvert.SerializeObject(model);
                                rs2.Publish("PCUploadError", msg);
                                    continue;
                            }
                        }

                        // A finished image passes if its name matches either the stored or the
                        // original file name of any order image.
                        List<string> fileNameArr1 = orderImages.ConvertAll(m =>Path.GetFileNameWithoutExtension( m.file_name));
                        List<string> fileNameArr2 = orderImages.ConvertAll(m =>Path.GetFileNameWithoutExtension(m.original_file_name));
                        var matchImages = fileNameArr.Where(m =>
                            fileNameArr1.Contains(m) 
                            || fileNameArr2.Contains(m)
                            );
                        // Order images with no finished match are not checked here; the order
                        // fails only when a finished image matches nothing.
                        if (matchImages.Count() < finishedImageCount)
                        {
                                rs2.KeyDelete(order_num, true).Wait();
                            // This error record carries bare names without extensions, with
                            // repeats collapsed by Except, whereas the count error sends full
                            // paths.
                            List<string> faildlist = fileNameArr.Except(matchImages).ToList();
                            message = dirName +  " 订单提交失败,有" + (procedureValue).ToString() +
                                      "图片的名称不符合，请修正后重试：" +
                                      string.Join(",", faildlist);
                                PartiallySubscribeModel model = new PartiallySubscribeModel()
                            {
                                    ProcedureSatus = procedureValue,
                                    ImagePath = faildlist,
                                    OrderNum = order_num,
                                    retoucher_id = ConfigManager.RetoucherID
                            };
                                string msg = JsonConvert.SerializeObject(model);
                                rs2.Publish("PCUploadError", msg);
                                continue;
                        }

                        // Stays empty for a procedure that none of the branches below handle, so
                        // nothing is uploaded or published for it.
                        List<string> imagePathList = new List<string>();

                        // Set only after validation passes and cleared below or in the catch, so
                        // an order is flagged only while its files are uploading.
                        busyFlag.Add(order_num, 1);
                        #region 同时上传原图+样片
                        // 转档 and 调色 upload to /<order>/<procedure name> with "_mt" removed from
                        // file names; example: a_mt.jpg for order 1001 in 调色 goes to
                        // /1001/调色/a.jpg.
                        if (productModel.ProcedureSatus == ProcedureValueEnum.转档 || productModel.ProcedureSatus == ProcedureValueEnum.调色)
                        {
                            string replaceStrToEmpty = "_mt";
                            string remotePath = "/" + order_num + "/" + productModel.ProcedureSatus.ToString();
                            imagePathList = FtpUploadFile(remotePath, fullPath, order_num, procedure_value: (int)productModel.ProcedureSatus, replaceStrToEmpty: replaceStrToEmpty);
                        }
                        #endregion
                        #region 同时上传原图+样片
                        else if (productModel.ProcedureSatus == ProcedureValueEnum.精修)
                        {
                            // For 精修, an order in 改片中 goes to version folder 0 with names
                            // unchanged; any other state goes to version folder 1 with "_mt"
                            // removed.
                            if (productModel.order_state == OrderStateEnum.改片中)
                            {
                                string remotePath_gai = "/" + order_num + "/" + productModel.ProcedureSatus.ToString();
                                int ver_gai = 0;
                                string finalPath = remotePath_gai + "/" + ver_gai.ToString();
                                imagePathList = FtpUploadFile(finalPath, fullPath, order_num, procedure_value: (int)productModel.ProcedureSatus);
                            }
                            else
                            {
                                string remotePath_soure = "/" + order_num + "/" + productModel.ProcedureSatus.ToString();
                                string remotePath_sp = remotePath_soure + "/1";
                                imagePathList = FtpUploadFile(remotePath_sp, fullPath, order_num, procedure_value: (int)productModel.ProcedureSatus, replaceStrToEmpty: "_mt");
                            }
                        }
                        #endregion
                        #region 上传审核原图
                        else if (productModel.ProcedureSatus == ProcedureValueEnum.审核)
                        {
                            // 审核 uploads into folder 0 of the 精修 tree, the same target 改片 uses
                            // below, and keeps names as they are.
                            string remotePath_check = "/" + order_num + "/精修";
                            string finalPath = remotePath_check + "/0";
                            imagePathList = FtpUploadFile(finalPath, fullPath, order_num, procedure_value: (int)productModel.ProcedureSatus);
                        }
                        #endregion
                        #region 处理改片
                        else if (productModel.ProcedureSatus == ProcedureValueEnum.改片)
                        {

                            string remotePath_gai = "/" + order_num + "/精修";
                            int ver_gai = 0;
                            string finalPath = remotePath_gai + "/" + ver_gai.ToString();
                            imagePathList = FtpUploadFile(finalPath, fullPath, order_num, procedure_value: (int)productModel.ProcedureSatus);
                        }
                        #endregion

                        // Reached only when the uploads return normally; on an exception, the
                        // catch clears the flag instead.
                        busyFlag.Remove(order_num);
                            // PCUploadStart goes out only when at least one file uploaded; if
                            // every upload failed, nothing is published.
                            if (imagePathList.Count > 0)
                            {
                                PartiallySubscribeModel model = new PartiallySubscribeModel()
                                {
                                    ProcedureSatus = procedureValue,
                                    ImagePath = imagePathList,
                                    OrderNum = order_num,
                                    retoucher_id = ConfigManager.RetoucherID
                                };
                                string msg = JsonConvert.SerializeObject(model);
                                rs2.Publish("PCUploadStart", msg);
                                RedisHelper.Common.UploadJobWriteLog($"半成品文件上传信息：{msg}：发布成功");
                                Exceptionless.ExceptionlessClient.Default.SubmitLog($"半成品文件上传信息：{msg}：发布成功");
                            }
                    }
                  }
                  catch (Exception ex)
                  {
                    RedisHelper.Common.CloudLog("上传半成品文件异常：", ex);
                    Exceptionless.ExceptionlessClient.Default.SubmitLog("上传半成品文件异常：" + ex);
                    // This order's error replaces any earlier message, and its busy flag is
                    // cleared so a later pass can try it again.
                    message = currOrderNum + " 上传半成品文件异常：" + ex.Message;
                    if (busyFlag.ContainsKey(currOrderNum)) busyFlag.Remove(currOrderNum);
                  }
                }

            }
            catch (Exception ex)
            {
                RedisHelper.Common.CloudLog("上传半成品文件异常：", ex);
                    Exceptionless.ExceptionlessClient.Default.SubmitLog("上传半成品文件异常：" + ex);
                    // Failures outside an order's own try, such as listing the directories, land
                    // here and leave the message unchanged.
                    if(!string.IsNullOrWhiteSpace(currOrderNum) && busyFlag.ContainsKey(currOrderNum)) busyFlag.Remove(currOrderNum);
            }
            return message;
        }

        /// <summary>
        /// 远程上传图片
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="localImagePaths"></param>
        /// <param name="order_num"></param>
        public List<string> FtpUploadFile(string remotePath, List<string> localImagePaths, string order_num,int procedure_value, string replaceStrToEmpty = "")
        {
            List<string> uploadsucceededHttpPath = new List<string>();
            // A null list returns an empty result instead of throwing.
            if (localImagePaths != null)
            {
                int count = 0;
                foreach (var item in localImagePaths)
                {
                    string imageName = Path.GetFileName(item);
                    if(!string.IsNullOrWhiteSpace(replaceStrToEmpty))
                    {
                        // Replace removes every occurrence, not only a suffix; example:
                        // b_mt_mt.jpg becomes b.jpg and x_mtz.jpg becomes xz.jpg.
                        imageName = imageName.Replace(replaceStrToEmpty, "");
                    }
                    string fullFtpPath = remotePath + "/" + imageName;
                    // Non-image files are skipped, so they are neither uploaded nor counted.
                    if (RedisHelper.Common.IsImageFile(item))
                    {
                        FtpStatus uploadStatus = ftpClient.UploadFile(item, fullFtpPath);

                        // Failed uploads are neither counted nor returned, so the running count
                        // always equals the returned list's size.
                        if (uploadStatus == FtpStatus.Success)
                        {
                            uploadsucceededHttpPath.Add(fullFtpPath);
                            count++;
                            // Each success publishes the running total through rs1 on
                            // PostActualScheduleCount; example: after the third uploaded file,
                            // finish_product_count is 3.
                            UpdateFinishProductCountModel up = new UpdateFinishProductCountModel
                            {
                                finish_product_count = count,
                                order_num = order_num,
                                procedure_value = procedure_value
                            };

                            string jsonStr = JsonConvert.SerializeObject(up);
                            long success = rs1.Publish("PostActualScheduleCount", jsonStr);

                        }

                    }
                }
            }
            return uploadsucceededHttpPath;
        }

        #endregion

        #region 开启作业

        /// <summary>
        /// 开始作业
        /// </summary>
        public string JobProc()
        {
            string msg= SemiFinishedImageUpload();
            // JobDone always reports success; failures reach the caller only through the returned
            // message.
            JobDone?.Invoke(JobName, true, "上传成功");
            return msg;
        }
        #endregion
    }
}
