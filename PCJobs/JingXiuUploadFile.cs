/*
 * Uploads an order's finished retouched images to a file service and registers each uploaded file
 * against its order. It also reports progress to a local upload queue table and a progress grid.
 * For each order, PostUploadImg checks the order's procedure value through the web API, gets a
 * token from GetToken, creates one file list per order line and records the images in the local
 * queue when the order has no rows yet. It then hands each upload to
 * RedisHelper.Common.MultiTaskExcute and waits on the shared task list before counting. When the
 * success count reaches the expected total, the order's procedure and state are advanced;
 * otherwise, with isReset, the method calls itself once for the leftover images. GetToken keeps
 * one token in a static dictionary until five minutes before the end time the service reports.
 */
using BRARENEX.Framework.FileServerWebHelper.Model;
using BRARENEX.Framework.FileServerWebHelper.Model.ReqParams;
using BRARENEX.Framework.FileServerWebHelper.Model.ResObj;
using Newtonsoft.Json;
using PCJobs.Enum;
using PCJobs.Model;
using PCJobs.SQLite;
using RedisHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCJobs
{
    /// <summary>
    /// Every remote call goes through the injected web API helper, while the token cache is static,
    /// so all instances reuse one cached token.
    /// </summary>
    public class JingXiuUploadFile
    {
        private readonly WebApiHelper webApiHelper;
        public JingXiuUploadFile(WebApiHelper pwebApiHelper)
        {
            this.webApiHelper = pwebApiHelper;
        }
        /// <summary>
        /// Returns finished, which becomes true once any order in the list completes and stays true
        /// for later orders. It returns true at once when an order's procedure value is outside 40,
        /// 50 and 60, and returns the result so far when no token can be had; both exits skip the
        /// remaining orders. ImgTotal matters only when order_state is 改片中. customName is appended
        /// to the order folder name. isReset allows one retry of leftover images, and isContinue
        /// enables skipping names in the UploadTemp list.
        /// </summary>
        public bool PostUploadImg(List<GetTaskFinishedInfoModel> finishedInfoModels, List<string> ImagePath, OrderStateEnum? order_state = null,int ImgTotal=0,bool isReset=false,bool isContinue =false, string customName = "")
        {
            bool finished = false;
            foreach (var model in finishedInfoModels)
            {
                string order_num = model.order_num;
                // count is the number of this order's images treated as done, including names
                // skipped because the resume list already holds them; it is compared with the
                // image total to decide completion.
                int count = 0;
                // Full paths uploaded in this call, used after the wait to work out which images
                // the retry still needs.
                List<string> upSuccessList = new List<string>();
                try
                {
                    // With a null ImagePath no image is uploaded for any order and count stays 0.
                    if (ImagePath != null)
                    {
                        //根据订单--获取订单--任务节点
                        var procedureResult = webApiHelper.GetCorrectRealstate(order_num);
                        // A code of 1 from the procedure lookup skips this order entirely,
                        // including the completion check at the end of the loop body.
                        if (procedureResult.code == 1)
                        {
                            continue;
                        }
                        var task_value = procedureResult.data?.procedure_value;
                        // A null procedure value passes this check, and the folder lookup below
                        // then falls back to "40".
                        if (task_value != null && task_value.ToString() != "40" && task_value.ToString() != "50" && task_value.ToString() != "60")//当前节点为40、50、60方可上传
                        {
                            RedisHelper.Common.UploadJobWriteLog(order_num + " 订单上传失败 :" + task_value.ToString() + " 当前订单的状态节点不符合，终止这次上传 ");
                            return true;
                        }

                        // ImagePath is reassigned, so the filtered list is what the counts, the
                        // retry and every later order in the list see.
                        ImagePath = ImagePath.Where(m => RedisHelper.Common.IsImageFile(m)).ToList();//过滤出图片文件进行上传
                        //1.创建精修图文件清单-获取文件编号
                        string orderPath = string.IsNullOrWhiteSpace(customName) ? order_num : order_num + "_" + customName;
                        // Example: order A1, customName x and procedure value 40 give
                        // PCDir\A1_x\文件上传\ plus uppairs[40]; when that entry is a single folder
                        // name, the resume list below sits at PCDir\A1_x\文件上传\UploadTemp whichever
                        // procedure folder is chosen.
                        var gdir = ConfigManager.PCDir + "\\" + orderPath + "\\文件上传" + "\\" + UploadFloderPath.uppairs[Convert.ToInt32(task_value ?? "40")];
                        //上传前先创建临时目录，用于存储上传成功的文件名称，防止超时重试
                        string txtTempFile = System.IO.Path.GetDirectoryName(gdir) + "\\UploadTemp";
                        //获取当前图片已上传列表-txt
                        List<string> cacheImgPath = null;
                        // The resume list is deleted as soon as it is read; names skipped this run
                        // are written to it again, so an interrupted run still holds them.
                        if (isContinue)
                        {
                            if (File.Exists(txtTempFile))
                            {
                                cacheImgPath = TextHelper.ReadTextList(txtTempFile);
                                File.Delete(txtTempFile);
                            }
                        }
                        var creater = "PCNet_" + ConfigManager.RetoucherID;
                        // A token is fetched for each order, but GetToken serves it from its cache
                        // until it nears expiry.
                        var token = GetToken();
                        RedisHelper.Common.UploadJobWriteLog("精修图上传 获取中台Token：" + (string.IsNullOrWhiteSpace(token) ? "失败" : "成功"));
                        if (string.IsNullOrWhiteSpace(token))
                        {
                            RedisHelper.Common.UploadJobWriteLog("精修上传阶段 获取文件中台Token失败，上传失败！");
                            return finished;
                        }
                        //获取图片关联的 产品行关联
                        var ordernolinenoList = model.orderImages.ConvertAll(m => m.origin_order_lineno)?.Distinct().ToList();
                        Dictionary<string, string> orderlinenoFileno = new Dictionary<string, string>();
                        foreach (var orderlineno in ordernolinenoList)
                        {
                            var res = webApiHelper.CreateFileList(orderlineno, model.origin_order_num, token, 5, creater);
                            RedisHelper.Common.UploadJobWriteLog("精修图上传 根据产品行创建文件单号：" + JsonConvert.SerializeObject(res));
                            if (res.code == 0)
                            {
                                var fileno = res?.data?.fileListNo;
                                orderlinenoFileno.Add(orderlineno, fileno);
                            }
                        }

                        //2.上传文件，如果失败则重试
                        if (!UploadFileQueueDal.ExistRow(order_num))
                        {
                            // Queue rows are inserted only when the order has none, so a resumed
                            // order keeps its existing rows and states. ProcedureValue here is the
                            // 1-based position of each image in the list, and the grid row starts
                            // at 0 of the image total.
                            List<tbUploadFileQueue> tbUploadFilesList = new List<tbUploadFileQueue>();
                            int upQueueCount = 0;
                            foreach (var path in ImagePath)
                            {
                                ++upQueueCount;
                                tbUploadFilesList.Add(new tbUploadFileQueue()
                                {
                                    FileName = System.IO.Path.GetFileName(path),
                                    UploadLoacalPath = path,
                                    UploadState = 0,
                                    ImagePath = path,
                                    OrderNum = order_num,
                                    ProcedureValue = upQueueCount
                                });
                            }
                            UploadFileQueueDal.InsertUploadQueue(tbUploadFilesList);
                            TaskScheTableHandler.AddGridData(1, new TaskScheduleModel() { imageSchedule = 0, ImageTotal = upQueueCount, orderNum = order_num, customName = customName });

                        }

                        var taskList = new List<Task>();

                        foreach (var filepath in ImagePath)
                        {
                            // Empty paths are skipped and never counted, so an order containing
                            // one cannot reach count == ImagePath.Count.
                            if (filepath.Length <= 0)
                            {
                                continue;
                            }

                            //略缩图ID获取 和 原文件名匹配
                            string filename = System.IO.Path.GetFileName(filepath);
                            // A name found in the resume list is written back to the new
                            // UploadTemp file and counted without uploading. For example, 10
                            // images with 3 cached names start count at 3, and only 7 uploads are
                            // attempted.
                            if (isContinue)
                            {
                                if (cacheImgPath != null)
                                {
                                    if (cacheImgPath.Count > 0)
                                    {
                                        if (cacheImgPath.Contains(filename))
                                        {
                                            //文件名已上传，则跳过此次循环进行下一次文件上传
                                            TextHelper.WriteText(txtTempFile, filename);
                                            lock (upSuccessList) ++count;
                                            continue;
                                        }
                                    }
                                }
                            }
                            // tfilename is the name sent to the file service; it differs from the
                            // local name only when the match goes through original_file_name.
                            string tfilename = filename;
                            // Matching first compares the local name without extension to
                            // file_name, ignoring case. If that fails, it compares with
                            // original_file_name without extension and renames the upload to
                            // file_name plus the local extension. Example: local IMG_1.jpg whose
                            // image has original_file_name IMG_1.png and file_name P01 is uploaded
                            // as P01.jpg.
                            var tmodel = model.orderImages?.FirstOrDefault(m => m.file_name.Equals(System.IO.Path.GetFileNameWithoutExtension(tfilename), StringComparison.CurrentCultureIgnoreCase));
                            //通过OriginalFileName匹配
                            if (tmodel == null)
                            {
                                tmodel = model.orderImages?.FirstOrDefault(m => System.IO.Path.GetFileNameWithoutExtension(m.original_file_name).Equals(System.IO.Path.GetFileNameWithoutExtension(tfilename), StringComparison.CurrentCultureIgnoreCase));
                                if (tmodel != null)
                                {
                                    tfilename = tmodel.file_name + System.IO.Path.GetExtension(tfilename);
                                }
                            }
                            // An unmatched image is logged and never counted, so the order stays
                            // unfinished unless the 改片中 total is reached.
                            if (tmodel == null)
                            {
                                RedisHelper.Common.UploadJobWriteLog(model.order_num + " 找不到匹配名称的图片" + tfilename + ",上传失败 已跳过！请手动处理正确的图片名称再上传。");
                                continue;
                            }

                            // When CreateFileList failed for this line, its image is skipped and
                            // the order falls through to the "not finished" branch.
                            if (!orderlinenoFileno.TryGetValue(tmodel.origin_order_lineno, out var fileListNo))
                            {
                                continue;
                            }
                            if (filepath.Length > 0)
                            {
                                // The lambda captures filepath, filename, tfilename, tmodel and
                                // fileListNo, all declared inside the loop, so each task works on
                                // its own image.
                                RedisHelper.Common.MultiTaskExcute(taskList, 5, () =>
                                {
                                    //获取文件MD5
                                    long fileLength = 0;
                                    // fileLength is filled through the out parameter and cast to
                                    // int for every size field.
                                    string filemd5 = RedisHelper.Common.GetMD5HashFromFile(filepath, out fileLength);

                                    // fileId is sent only when fine_ref_file_id is non-zero and is
                                    // null otherwise; mainFileId carries the image's ref_file_id.
                                    uploadFileReq req = new uploadFileReq()
                                    {
                                        fileListNo = fileListNo,
                                        convertFormat = 0,
                                        sendMsg = 0,
                                        creater = creater,
                                        fileId = tmodel.fine_ref_file_id == 0 ? null : (long?)tmodel.fine_ref_file_id,
                                        md5 = filemd5,
                                        fileName = tfilename,
                                        mainFileId = tmodel?.ref_file_id,
                                        size = (int)fileLength,
                                        state = 0,
                                        thumbnail = 1,
                                        type = 102
                                    };
                                    RedisHelper.Common.UploadJobWriteLog("精修图上传 上传接口参数：" + JsonConvert.SerializeObject(req) + " --- " + filepath);
                                    var uploadres = webApiHelper.uploadFile2(req, filepath, token);
                                    RedisHelper.Common.UploadJobWriteLog("精修图上传 文件中台上传精修图片 返回结果：" + JsonConvert.SerializeObject(uploadres));
                                    // The upload counts as successful on code 200, whereas the
                                    // registration below needs code 0 with data true.
                                    if (uploadres.code == 200)
                                    {
                                        var uploadedFile = uploadres.data;
                                        var imgPathInfo = new List<BasicFileInfoViewModel>()
                                        {
                                            new BasicFileInfoViewModel()
                                            {
                                                // fileId, each thumb's fileId and each thumb's width
                                                // are read with .Value. If a success response lacks
                                                // one, the task throws; Task.WaitAll rethrows it,
                                                // and the catch logs the order as failed.
                                                FileId=uploadedFile.fileId.Value,
                                                FileListNo=fileListNo,
                                                FileMD5=filemd5,
                                                FileName=tfilename,
                                                FileSize=(int)fileLength,
                                                FileURL=uploadedFile.url,
                                                ImageType=ImageTypeDefineEnum.Fine,
                                                OriginalFileName=filename,
                                                OriginFileId= tmodel?.ref_file_id,
                                                ThumbInfos= uploadedFile.thumbs.Select(m=>new BaseThumbInfoViewModel()
                                                {
                                                   Height=m.height,ThumbFileId=m.fileId.Value,ThumbSize=Convert.ToInt32(m.thumbnSize),ThumbURL=m.url,Width=m.width.Value
                                                }).ToList()
                                            }
                                        };

                                        RedisHelper.Common.UploadJobWriteLog("精修图上传 上传精修完后插入数据 请求参数：" + 5 + " ，" + model.origin_order_num + " ," + JsonConvert.SerializeObject(imgPathInfo));
                                        // The info list is registered under origin_order_num, not
                                        // order_num, using the same fileListNo the file was
                                        // uploaded into.
                                        var uploadInfoIntoFile = webApiHelper.UploadFineImageInfo(5, model.origin_order_num, imgPathInfo);
                                        RedisHelper.Common.UploadJobWriteLog("文件中台上传精修完后插入数据 返回结果：" + JsonConvert.SerializeObject(uploadInfoIntoFile));
                                        // A file counts as uploaded only when both the upload and
                                        // the registration of its info succeed. Only then is the
                                        // local file name appended to the UploadTemp list; a later
                                        // run with isContinue reads that list and skips those
                                        // names, so an interrupted order resumes without
                                        // re-uploading and a failed registration is tried again.
                                        if (uploadInfoIntoFile.code == 0 && uploadInfoIntoFile.data == true)
                                        {
                                            // Writing the name, counting, updating the remote
                                            // actual count, the queue row and the grid happen in
                                            // the same order in the retry branch. The actual count
                                            // sent is the image total plus count, so with 10
                                            // images a third success sends 13.
                                            TextHelper.WriteText(txtTempFile, filename);
                                            // count and upSuccessList are changed from several
                                            // pool tasks at once, so both change under one lock.
                                            lock (upSuccessList)
                                            {
                                                upSuccessList.Add(filepath);
                                                ++count;
                                            }
                                            //更新改片实际数量
                                            webApiHelper.UpdateActualScheduleCount(model.order_num, "40", (ImagePath.Count + count).ToString());
                                            //更新上传队列表状态
                                            UploadFileQueueDal.UpdateUploadState(order_num, filename);
                                            TaskScheTableHandler.UpdateGridData(1, new TaskScheduleModel() { imageSchedule = count, orderNum = order_num, ImageTotal = ImagePath.Count, customName = customName });
                                        }
                                    }
                                    else
                                    {
                                        // On a failed upload the task waits 10 seconds and retries
                                        // once with the same request and token. Wait blocks so the
                                        // retry finishes before the task ends, and a second
                                        // failure leaves the image uncounted.
                                        RedisHelper.Common.UploadJobWriteLog("order_num:" + order_num + "，" + filepath + ", 精修图片上传失败：" + uploadres.msg + " 10秒后重试");
                                        Task.Delay(10000).ContinueWith(t =>
                                        {
                                            RedisHelper.Common.UploadJobWriteLog("order_num:" + order_num + "，" + filepath + ", 精修图片上传失败,重试开始");
                                            //失败后重试一次
                                            uploadres = webApiHelper.uploadFile2(req, filepath, token);
                                            RedisHelper.Common.UploadJobWriteLog("(重试)文件中台上传精修图片 返回结果：" + JsonConvert.SerializeObject(uploadres));
                                            if (uploadres.code == 200)
                                            {
                                                var uploadedFile = uploadres.data;
                                                var imgPathInfo = new List<BasicFileInfoViewModel>()
                                        {
                                            new BasicFileInfoViewModel()
                                            {
                                                FileId=uploadedFile.fileId.Value,
                                                FileListNo=fileListNo,
                                                FileMD5=filemd5,
                                                FileName=tfilename,
                                                FileSize=(int)fileLength,
                                                FileURL=uploadedFile.url,
                                                ImageType=ImageTypeDefineEnum.Fine,
                                                OriginalFileName=filename,
                                                OriginFileId= tmodel?.ref_file_id,
                                                ThumbInfos= uploadedFile.thumbs.Select(m=>new BaseThumbInfoViewModel()
                                                {
                                                   Height=m.height,ThumbFileId=m.fileId.Value,ThumbSize=Convert.ToInt32(m.thumbnSize),ThumbURL=m.url,Width=m.width.Value
                                                }).ToList()
                                            }
                                        };
                                                var uploadInfoIntoFile = webApiHelper.UploadFineImageInfo(5, model.origin_order_num, imgPathInfo);
                                                RedisHelper.Common.UploadJobWriteLog("(重试)文件中台上传精修完后插入数据 返回结果：" + JsonConvert.SerializeObject(uploadInfoIntoFile));
                                                if (uploadInfoIntoFile.code == 0 && uploadInfoIntoFile.data == true)
                                                {
                                                    TextHelper.WriteText(txtTempFile, filename);
                                                    lock (upSuccessList)
                                                    {
                                                        upSuccessList.Add(filepath);
                                                        ++count;
                                                    }
                                                    //更新改片实际数量
                                                    webApiHelper.UpdateActualScheduleCount(model.order_num, "40", (ImagePath.Count + count).ToString());
                                                    //更新上传队列表状态
                                                    UploadFileQueueDal.UpdateUploadState(order_num, filename);
                                                    TaskScheTableHandler.UpdateGridData(1, new TaskScheduleModel() { imageSchedule = count, orderNum = order_num, ImageTotal = ImagePath.Count, customName = customName });
                                                }
                                            }
                                        }
                                        ).Wait();

                                    }


                                });

                            }
                        }

                        // After this wait count holds its final value for the checks below, and an
                        // exception from any task surfaces here and goes to the catch.
                        Task.WaitAll(taskList.ToArray());
                        // Because && binds tighter than ||, this reads as (改片中 and count equals
                        // ImgTotal) or count equals the image total; otherwise UploadTemp keeps
                        // the names for a later isContinue run.
                        if ((order_state == OrderStateEnum.改片中 && count == ImgTotal || count == ImagePath.Count) && File.Exists(txtTempFile))
                        {
                            File.Delete(txtTempFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message and stack trace are logged, and the order then goes on to
                    // the completion check with whatever count was reached.
                    RedisHelper.Common.UploadJobWriteLog(order_num + " 精修图上传异常：" + ex.Message + " --- " + ex.StackTrace);
                }

                // A failed order still reaches this check because the catch logs the error;
                // ImagePath is null only when the caller passed null.
                if (ImagePath != null && (count == ImagePath.Count || (order_state == OrderStateEnum.改片中 && count == ImgTotal)))
                {
                    RedisHelper.Common.UploadJobWriteLog(string.Format("{0} 订单精修成品上传完成,共上传{1}张", model.order_num, count));

                    // 1.改片完成 2.通知订单管理中订单状态改变
                    var stageResult = webApiHelper.UpdateProcedureState(model.order_num, 3, 0, (int)ProcedureValueEnum.审核);
                    // The order state is set to "70" only when the procedure update returns 0; any
                    // other result leaves the order state unchanged.
                    if (stageResult == 0) //修改节点状态
                    {
                        webApiHelper.UpdateOrderState(model.order_num, "70"); //修改订单状态
                    }
                    //改片中时，按制作图片数量*2更新实际数量
                    if (order_state == OrderStateEnum.改片中)
                    {
                        // In 改片中 the actual count is overwritten with twice ImgTotal, so ImgTotal
                        // 12 sends 24, replacing the per-image values sent during upload.
                        webApiHelper.UpdateActualScheduleCount(model.order_num, "40", (ImgTotal * 2).ToString());
                    }

                    finished = true;
                    // Queue rows are deleted only on completion, so an unfinished order keeps its
                    // rows and a later call does not insert them again.
                    UploadFileQueueDal.DelUploadQueue(model.order_num);
                }
                else
                {
                    RedisHelper.Common.UploadJobWriteLog(string.Format("{0} 订单精修成品上传未完成 ,已上传{1}张，剩下的继续上传", model.order_num, count));
                    if (isReset)
                    {
                        // Except drops uploaded paths and any duplicates. Names skipped through
                        // the resume list stay in the remaining list, and the nested call with
                        // isContinue skips them again from UploadTemp. Example: 7 of 10 uploaded
                        // leaves 3, and the nested call completes when its own count reaches 3.
                        List<string> remaining = ImagePath.Except(upSuccessList).ToList(); //重试上传 过滤已经传输完成的文件 防止重复上传
                        // The retry runs for this order alone with the reduced path list, and an
                        // earlier finished order still counts.
                        finished = PostUploadImg(new List<GetTaskFinishedInfoModel> { model }, remaining, order_state, ImgTotal, false,isContinue,customName) || finished;//类似重试上传，不同重试超过次数停止
                    }

                }
            }
            return finished;
        }

        /// <summary>
        /// Maps one fixed key to "token|expiry". The expiry is written with DateTime.ToString and
        /// read back with Convert.ToDateTime, both in the current culture.
        /// </summary>
        private static Dictionary<string, string> tokendic = new Dictionary<string, string>();
        /// <summary>
        /// Returns the cached token until its stored time passes, then asks the service with the
        /// configured access key. A non-200 response yields an empty string and an exception yields
        /// null; callers test with IsNullOrWhiteSpace to cover both.
        /// </summary>
        public string GetToken() {
            try
            {
                string keyToken = "cloud.fileserver.token";
                string token = "";
                if (tokendic.ContainsKey(keyToken))
                {
                    string[] ts = tokendic[keyToken].Split('|');
                    // Once the stored time has passed, token is left empty so the request below
                    // runs.
                    if (DateTime.Now > Convert.ToDateTime(ts[1]))
                    {
                        token = "";
                    }
                    else
                    {
                        token = ts[0];
                    }
                }
                if (string.IsNullOrWhiteSpace(token))
                {
                    var accessKey = ConfigManager.FileServerAccessKey;
                    var res = webApiHelper.GetFileServerToken(accessKey);
                    if (res.code == 200)
                    {
                        // Five minutes are taken off the reported end time, so endTime 10:00 is
                        // stored as 09:55 and a call at 09:56 fetches a new token.
                        string endTime = Convert.ToDateTime(res.data.endTime).AddMinutes(-5).ToString();
                        token = res.data.token;
                        RedisHelper.Common.UploadJobWriteLog("获取文件中台Token：code=" + res.code + " endTime=" + res.data.endTime);
                        // Only a successful response updates the cache; after a failure the
                        // expired entry stays, and the next call asks the service again.
                        tokendic[keyToken] = token + "|" + endTime;
                    }
                    else
                    {
                        RedisHelper.Common.UploadJobWriteLog("获取文件中台Token错误 ：" + JsonConvert.SerializeObject(res));
                    }
                }
                return token;
            }
            catch (Exception ex)
            {
                RedisHelper.Common.UploadJobWriteLog("获取文件中台Token错误 ：" + ex.Message + " --- " + ex.StackTrace);
                return null;
            }
        }
     }
}
