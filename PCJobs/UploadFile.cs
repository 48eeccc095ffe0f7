/*
 * Submits a finished order's images from the local work folder under ConfigManager.PCDir to the
 * server. UploadPath finds the order folder and its stage subfolder and checks the image files
 * there against the order's image list. It then uploads 转档 and 调色 orders itself and hands 精修, 审核
 * and 改片 orders to JingXiuUploadFile. The 转档/调色 path runs uploads through
 * RedisHelper.Common.MultiTaskExcute and keeps a record of finished names for resuming, plus a
 * queue through UploadFileQueueDal and a progress grid through TaskScheTableHandler. It advances
 * the order state only when every file is done. The WebApiHelper and the RabbitMQ producer are
 * static and shared by all instances.
 */
using Newtonsoft.Json;
using PCJobs.Enum;
using PCJobs.Model;
using PCJobs.RabbitMq;
using PCJobs.SQLite;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace PCJobs
{
    /// <summary>
    /// 上传文件
    /// </summary>
    public class UploadFile
    {
        /// <summary>
        /// Shared by every instance. Only the first constructor call creates it, so the host passed
        /// to later instances is ignored.
        /// </summary>
        private static WebApiHelper webApiHelper;
        /// <summary>
        /// Created on the first 精修 notification and reused for later ones in the same process.
        /// </summary>
        private static RabbitProducerToPcStation rabbitProducer = null;
        public UploadFile(string host)
        {
           if(webApiHelper==null)
           webApiHelper = new WebApiHelper(host);
        }
       
        /// <summary>
        /// 提交订单图片
        /// </summary>
        /// <param name="endInfo">PC工作站返回的订单信息</param>
        /// <param name="finishedInfoModels">后期任务列表(如果有精修图片上传)</param>
        /// <param name="isContinue">是否续传</param>
        /// <returns></returns>
        public string UploadPath(EndInfoModel endInfo, List<GetTaskFinishedInfoModel> finishedInfoModels = null, bool isContinue = false)
        {
            // PCDir must be set before this call, because DirectoryInfo throws on a null path.
            DirectoryInfo rootDirectory = new DirectoryInfo(ConfigManager.PCDir);
            if (rootDirectory.Exists)
            {
                // Holds the message for the operator. It stays empty on success, and the 转档 path
                // appends to it so notes about skipped files survive into the final result.
                string returnvalue = "";
                string orderNum = endInfo.order_num;
                string origin_order_num = endInfo.origin_order_num;
                // Only route types 1 and 2 lead to state calls on the failure paths below, and
                // type 2 also updates the origin order's job detail. Any other type just gets the
                // message.
                int route_type = endInfo.route_type;//创建订单类型  //1:正常订单(默认) 2:多修订单 3:新模特订单 4:产片数调整订单

                ProcedureValueEnum procedure = endInfo.procedure_value;
                // While an order is in 改片中 state, the stage folder, the count checks and the
                // failure state calls all use 审核 instead of the order's own procedure.
                if (endInfo.order_state == OrderStateEnum.改片中)
                {
                    procedure = ProcedureValueEnum.审核;
                }
                // For order 1001 with customer abc the folder name is 1001_abc; a blank customer
                // name leaves just 1001.
                string orderFolderName = string.IsNullOrWhiteSpace(endInfo.customer_name) ? orderNum : orderNum + "_" + endInfo.customer_name;
                var orderDirs = rootDirectory.GetDirectories();
                // The folder is named orderFolderName, or orderFolderName followed by "_" and more.
                // If several folders match, the one created most recently wins.
                var orderDir = orderDirs != null ? orderDirs
                       .OrderByDescending(x => x.CreationTime).FirstOrDefault(m => m.Name == orderFolderName || m.Name.StartsWith(orderFolderName + "_")) : null;
                // Even with no matching folder, the state is still reported. The folder and its
                // 文件上传 stage subfolder are then created so the operator has a place to copy files.
                if (orderDir == null)
                {
                    returnvalue = orderFolderName + " 订单提交目录为空，请先把文件复制到目录下 再提交！";
                    RedisHelper.Common.UploadJobWriteLog(returnvalue);
                    if(route_type==1)
                    webApiHelper.ChangeState(orderNum, procedure);
                    else if (route_type == 2)
                    {
                        webApiHelper.ChangeState(orderNum, procedure);
                        webApiHelper.PostUpdateJobDtlStatus(origin_order_num, procedure);
                       
                    }
                    // The subfolder name comes from UploadFloderPath.uppairs at the procedure's
                    // integer value, so that table needs an entry for each procedure used here.
                    var genlocal = ConfigManager.PCDir + "\\" + orderFolderName + "\\文件上传\\" + UploadFloderPath.uppairs[(int)procedure];
                    if (!Directory.Exists(genlocal))
                    {
                        Directory.CreateDirectory(genlocal);
                    }
                    return returnvalue;
                }

                string torderDirName = orderDir.Name;
                // Takes the text between the first and second underscore: 1001_abc_2 gives abc,
                // and a name with no underscore gives an empty string.
                string customName = torderDirName.Contains("_") ? torderDirName.Split('_')[1] : "";
                RedisHelper.Common.UploadJobWriteLog("订单号:" + orderNum + "开始半成品上传进程");

                string tpath = ConfigManager.PCDir + "\\" + torderDirName + "\\文件上传\\" + UploadFloderPath.uppairs[(int)procedure];
                DirectoryInfo rootpath = new DirectoryInfo(tpath);
                // A missing stage folder is created and the run ends, so the operator can fill it
                // and submit again.
                if (!rootpath.Exists)
                {
                    RedisHelper.Common.UploadJobWriteLog("成品文件夹：" + tpath + "  不存在");
                    returnvalue = "成品文件夹：" + tpath + "  不存在，已自动创建目录，请把文件复制到此目录下再提交。";
                    RedisHelper.Common.UploadJobWriteLog(returnvalue);
                    if (route_type == 1)
                        webApiHelper.ChangeState(orderNum, procedure);
                    else if (route_type == 2)
                    {
                        webApiHelper.ChangeState(orderNum, procedure);
                        webApiHelper.PostUpdateJobDtlStatus(origin_order_num, procedure);
                    }
                    rootpath.Create();
                    return returnvalue;
                }

                // Only files directly in the stage folder count, since subfolders are not
                // searched. Non-image files are dropped before counting.
                List<string> localPathList = Directory.EnumerateFiles(tpath).ToList();
                localPathList = localPathList.Where(m => RedisHelper.Common.IsImageFile(m)).ToList();
                // Extensions are removed and names are trimmed so they can be compared with the
                // order's file names below.
                var localFileNameList = localPathList.ConvertAll(m => Path.GetFileNameWithoutExtension(m)?.Trim());//文件名列表
                int localCount = localFileNameList.Count;//本地数量
                List<OrderImageInfo> oriList = endInfo.orderImages;//原始订单文件
                // Without the order's image list no name or count check is possible, so the run
                // stops here.
                if (oriList == null)
                {
                    returnvalue = torderDirName + " 订单原图数据为空，无法校验，请联系管理员修正！";
                    RedisHelper.Common.UploadJobWriteLog(returnvalue);
                    if (route_type == 1)
                        webApiHelper.ChangeState(orderNum, procedure);
                    else if (route_type == 2)
                    {
                        webApiHelper.ChangeState(orderNum, procedure);
                        webApiHelper.PostUpdateJobDtlStatus(origin_order_num, procedure);
                    }
                    return returnvalue;
                }
                // These two stages need at least as many images as the order has, and extra files
                // pass this check. For example, 8 local images against 10 order images fails.
                if (procedure == ProcedureValueEnum.转档 || procedure == ProcedureValueEnum.精修)
                {
                    if (localCount < oriList?.Count)
                    {
                        returnvalue = string.Format("{0} 订单提交失败,提交{1}图片的数量为{2} 少于订单图片数量{3}，请补足后重试 ", torderDirName, procedure.ToString(), localCount, oriList.Count);
                        RedisHelper.Common.UploadJobWriteLog(returnvalue);
                        if (route_type == 1)
                            webApiHelper.ChangeState(orderNum, procedure);
                        else if (route_type == 2)
                        {
                            webApiHelper.ChangeState(orderNum, procedure);
                            webApiHelper.PostUpdateJobDtlStatus(origin_order_num, procedure);
                        }
                        return returnvalue;
                    }
                }
                // 审核 needs only one image. Stages other than these three skip the count check
                // entirely.
                if (procedure == ProcedureValueEnum.审核)
                {
                    if (localCount == 0)
                    {
                        returnvalue = string.Format("{0} 订单提交失败,提交{1}图片的数量为{2},要求1张及以上，请补足后重试 ", torderDirName, procedure.ToString(), localCount);
                        RedisHelper.Common.UploadJobWriteLog(returnvalue);
                        if (route_type == 1)
                            webApiHelper.ChangeState(orderNum, procedure);
                        else if (route_type == 2)
                        {
                            webApiHelper.ChangeState(orderNum, procedure);
                            webApiHelper.PostUpdateJobDtlStatus(origin_order_num, procedure);
                        }
                        return returnvalue;
                    }
                }

                // A local name is accepted if it equals the stem of either the current file name
                // or the original file name of some order image.
                var fileNameArr1 = oriList.ConvertAll(m => Path.GetFileNameWithoutExtension(m.file_name)?.Trim());
                var fileNameArr2 = oriList.ConvertAll(m => Path.GetFileNameWithoutExtension(m.original_file_name)?.Trim());
                // List.Contains compares exactly, so case matters here: a local IMG_1 does not
                // match an order name img_1.
                var commlist = localFileNameList.Where(m =>
                fileNameArr1.Contains(m) ||
                fileNameArr2.Contains(m));
                // Every local image must match. The message lists each unmatched name once, since
                // Except also removes duplicates.
                if (commlist.Count() < localCount)
                {
                    var differList = localFileNameList.Except(commlist).ToList();
                    returnvalue = torderDirName + " 订单提交失败,有" + procedure.ToString() + "图片的名称不符合，请修正后重试：" + string.Join(",", differList);
                    RedisHelper.Common.UploadJobWriteLog(returnvalue);
                    if (route_type == 1)
                        webApiHelper.ChangeState(orderNum, procedure);
                    else if (route_type == 2)
                    {
                        webApiHelper.ChangeState(orderNum, procedure);
                        webApiHelper.PostUpdateJobDtlStatus(origin_order_num, procedure);
                    }
                    return returnvalue;
                }

                // From here the branch follows the order's own procedure_value, not the remapped
                // procedure.
                if (endInfo.procedure_value == ProcedureValueEnum.转档 || endInfo.procedure_value == ProcedureValueEnum.调色)
                {

                    // The server's current state is read again before uploading. A result code of
                    // 1 ends the run with an empty string, which the caller sees the same as
                    // success.
                    var realstate = webApiHelper.GetCorrectRealstate(orderNum);
                    if (realstate.code == 1)
                    {
                        return "";
                    }

                    string procedure_value = realstate.data?.procedure_value;
                    // Only the server values 10 and 30 allow the upload. Any other value,
                    // including null when data is missing, stops the run without a state call.
                    if (procedure_value != "10" && procedure_value != "30")
                    {
                        returnvalue = torderDirName + " 订单上传失败 :" + procedure_value + " 当前订单的状态节点不符合，终止这次上传 ";
                        RedisHelper.Common.UploadJobWriteLog(returnvalue);
                        return returnvalue;
                    }

                    string txtTempFile = tpath + "\\UploadTemp";
                    List<string> readList = null;

                    // On resume the record is read and then deleted. It is rebuilt as this run
                    // writes each skipped or uploaded file.
                    if (isContinue)
                    {
                        if (File.Exists(txtTempFile))
                        {
                            readList = TextHelper.ReadTextList(txtTempFile);
                            File.Delete(txtTempFile);
                        }
                    }
                    // Sets the server's total for this stage to the local image count before any
                    // upload starts.
                    webApiHelper.UpdateProcTotalCount(orderNum, ((int)endInfo.procedure_value).ToString(), localCount.ToString());
                    int actuCount = 0;

                    #region 加入队列
                    // Queue rows are written only when none exist for this order, so a resumed run
                    // keeps the rows and states from the earlier run.
                    if (!UploadFileQueueDal.ExistRow(orderNum))
                    {
                        List<tbUploadFileQueue> list = new List<tbUploadFileQueue>();
                        int i = 0;
                        foreach (var path in localPathList)
                        {
                            ++i;
                            // ProcedureValue on each row receives the file's 1-based position in
                            // the list, not a procedure value.
                            list.Add(new tbUploadFileQueue()
                            {
                                FileName = Path.GetFileName(path),
                                UploadLoacalPath = path,
                                UploadState = 0,
                                ImagePath = path,
                                OrderNum = orderNum,
                                ProcedureValue = i

                            });

                        }
                        UploadFileQueueDal.InsertUploadQueue(list);

                        // Adds a progress row to grid 1, starting at 0 of i images.
                        TaskScheTableHandler.AddGridData(1, new TaskScheduleModel()
                        {
                            imageSchedule = 0,
                            ImageTotal = i,
                            orderNum = orderNum,                              
                            customName = customName

                        });
                    }
                    #endregion

                    System.Collections.Generic.List<Task> taskList = new System.Collections.Generic.List<Task>();
                    foreach (var path in localPathList)
                    {
                        var filename = Path.GetFileName(path);

                        // 续传
                        if (isContinue)
                        {
                            // Names already in the record are counted as done without uploading
                            // and written to the new record again, so a second interruption still
                            // remembers them.
                            if (readList != null && readList.Count > 0)
                            {
                                if (readList.Contains(filename))
                                {
                                    TextHelper.WriteText(txtTempFile, filename);
                                    System.Threading.Interlocked.Increment(ref actuCount);
                                    continue;
                                }                                 

                            }
                            else
                            {
                                // When resuming finds no record or an empty one, every file is
                                // treated as done without uploading. The run then goes on to
                                // advance the order state.
                                actuCount = localCount;
                                break;
                            }
                        }

                        var tfilename = filename;
                        // Matching here ignores case, unlike the check above. The file_name stem
                        // is tried first, then the original_file_name stem. A match on the
                        // original name is sent under the order's file_name plus the local
                        // extension: local IMG_1.jpg with file_name F01 is sent as F01.jpg.
                        var tmodel = endInfo.orderImages?.FirstOrDefault(m => m.file_name.Equals(Path.GetFileNameWithoutExtension(tfilename), StringComparison.CurrentCultureIgnoreCase));
                        if (tmodel == null)
                        {
                            tmodel = endInfo.orderImages?.FirstOrDefault(m => Path.GetFileNameWithoutExtension(m.original_file_name).Equals(Path.GetFileNameWithoutExtension(tfilename), StringComparison.CurrentCultureIgnoreCase));
                            if (tmodel != null)
                                tfilename = tmodel.file_name + Path.GetExtension(tfilename);
                        }
                        // An unmatched file is skipped with a note. It is never counted, so the
                        // later count check fails the run.
                        if (tmodel == null)
                        {
                            returnvalue += orderNum + " 找不到匹配名称的图片" + tfilename + ",上传失败 已跳过！请手动处理正确的图片名称再上传。";
                            RedisHelper.Common.UploadJobWriteLog(orderNum + " 找不到匹配名称的图片" + tfilename + ",上传失败 已跳过！请手动处理正确的图片名称再上传。");
                        }
                        else
                        {                               
                            // 加入并发控制
                            RedisHelper.Common.MultiTaskExcute(taskList, 5, () =>
                            {
                                var imgParam = new InsertCorrectQueueV2Arg
                                {
                                    APIAccessToken = "",
                                    file_id = tmodel.file_id,
                                    file_list_no = tmodel.filelistno,
                                    new_name = tfilename,
                                    origin_order_no = tmodel.origin_order_no,
                                    task_id = endInfo.realstate_id,
                                    ref_ori_file_id = tmodel.ref_file_id
                                };
                                RedisHelper.Common.UploadJobWriteLog("上传转档图片,参数：" + JsonConvert.SerializeObject(imgParam));       
                                // A result code of 0 counts as success. Any other code leaves the
                                // file uncounted and out of the record, so a resume sends it
                                // again.
                                var result = webApiHelper.UploadZDImage2(imgParam, orderNum, path, tfilename);
                                RedisHelper.Common.UploadJobWriteLog("上传转档图片，结果：" + JsonConvert.SerializeObject(result));
                                if (result.code == 0)
                                {
                                    // Several uploads run at once, so the count is raised atomically.
                                    System.Threading.Interlocked.Increment(ref actuCount);
                                    // Only an uploaded name is recorded, so a failed one is sent
                                    // again on resume.
                                    TextHelper.WriteText(txtTempFile, filename);
                                    //上传完成每个图片，更新队列状态
                                    UploadFileQueueDal.UpdateUploadState(orderNum, filename);
                                    // The grid shows the shared counter as it stands after this
                                    // task's increment, with the total taken from the full local
                                    // list.
                                    TaskScheTableHandler.UpdateGridData(1, new TaskScheduleModel()
                                    {
                                        imageSchedule = actuCount,
                                        orderNum = orderNum,
                                        ImageTotal = localPathList.Count,                                  
                                        customName = customName

                                    });
                                }

                                // The server's running count is reported after every attempt,
                                // whether or not this upload succeeded.
                                webApiHelper.UpdateActualScheduleCount(orderNum, ((int)endInfo.procedure_value).ToString(), actuCount.ToString());


                            });
                        }
                    }
                    // All uploads must finish before the counts are compared.
                    Task.WaitAll(taskList.ToArray());

                    // The record and the queue rows are removed only when all images are done and
                    // the record file exists. A resumed run that found no record therefore leaves
                    // the queue rows in place.
                    if (actuCount == localCount && File.Exists(txtTempFile))
                    {
                        File.Delete(txtTempFile);
                        UploadFileQueueDal.DelUploadQueue(orderNum);
                    }

                    // The order moves on only when every image was counted as done; otherwise the
                    // operator is told to submit again.
                    if (actuCount < localCount)
                    {
                        // Appended, so any notes about skipped files gathered above come first in
                        // the message.
                        returnvalue += torderDirName + " 订单 上传失败，请稍后重试";
                        RedisHelper.Common.UploadJobWriteLog(returnvalue);
                        return returnvalue;
                    }
                    //调整状态  更改为待处理
                    webApiHelper.UpdateProcedureState(orderNum, 0, 2, (int)ProcedureValueEnum.初修);
                    // After the 初修 state change, the total is set again with the same local count,
                    // using 30 where the other calls pass the procedure value.
                    webApiHelper.UpdateProcTotalCount(orderNum, "30", localCount.ToString());
                }
                //精修的上传
                else if (endInfo.procedure_value == ProcedureValueEnum.精修 )
                {
                    //精修改片上传
                    if (endInfo.order_state == OrderStateEnum.改片中)
                    {
                        // With no finished task list, nothing is uploaded and the run returns an
                        // empty string.
                        if (finishedInfoModels != null)
                        {
                            webApiHelper.UpdateProcTotalCount(orderNum, ((int)endInfo.procedure_value).ToString(), localCount.ToString());
                            JingXiuUploadFile uploadfile = new JingXiuUploadFile(webApiHelper);
                            // In 改片中 state the order state and local count are passed on; the
                            // branch below passes null and 0 instead.
                            var flag = uploadfile.PostUploadImg(finishedInfoModels, localPathList,endInfo.order_state,localCount,true, isContinue, customName);
                            if (!flag)
                            {
                                returnvalue = torderDirName + " 订单 上传失败，请稍后重试";
                                RedisHelper.Common.UploadJobWriteLog(returnvalue);
                                if (route_type == 1)
                                    webApiHelper.ChangeState(orderNum, procedure);
                                else if (route_type == 2)
                                {
                                    webApiHelper.ChangeState(orderNum, procedure);
                                    webApiHelper.PostUpdateJobDtlStatus(origin_order_num, procedure);
                                }
                                return returnvalue;
                            }
                        }

                    }
                    else
                    {
                        if (finishedInfoModels != null)
                        {
                            webApiHelper.UpdateProcTotalCount(orderNum, ((int)endInfo.procedure_value).ToString(), localCount.ToString());
                            JingXiuUploadFile uploadfile = new JingXiuUploadFile(webApiHelper);

                         
                            var flag = uploadfile.PostUploadImg(finishedInfoModels, localPathList, null, 0,true,isContinue, customName);
                            if (!flag)
                            {
                                returnvalue = torderDirName + " 订单 上传失败，请稍后重试";
                                RedisHelper.Common.UploadJobWriteLog(returnvalue);
                                if (route_type == 1)
                                    webApiHelper.ChangeState(orderNum, procedure);
                                else if (route_type == 2)
                                {
                                    webApiHelper.ChangeState(orderNum, procedure);
                                    webApiHelper.PostUpdateJobDtlStatus(origin_order_num, procedure);
                                }
                                return returnvalue;
                            }
                            // Only the first finished task's retoucher is notified. The payload is
                            // a ResConsumerModel whose msgContant is itself a JSON string.
                            var retoucher_id = finishedInfoModels[0]?.retoucher_id;
                            if(!string.IsNullOrWhiteSpace(retoucher_id))
                            {
                                // Copies the order state onto the first task before it is
                                // serialized, so the published message carries it.
                                finishedInfoModels[0].order_state = endInfo.order_state;
                                string routingkey = MqQueueName.connect(retoucher_id);                                   
                                string downmodel = JsonConvert.SerializeObject(new ResConsumerModel { queueAction = MqQueueEnum.jingxiudownload, msgContant = JsonConvert.SerializeObject(finishedInfoModels[0]) });
                                try
                                {
                                    // The producer is built from RabbitmqHost on first use. A
                                    // publish failure is only logged, and the upload still counts
                                    // as successful.
                                    if(rabbitProducer==null)
                                    {
                                        rabbitProducer = new RabbitProducerToPcStation(ConfigManager.RabbitmqHost);
                                    }
                                    rabbitProducer.Publish(downmodel, routingkey);
                                }
                                catch (Exception ex)
                                {
                                    RedisHelper.Common.UploadJobWriteLog(routingkey+"----"+downmodel+"----------"+ex.Message);
                                }
                            }

                        }
                    }


                }
                //审核上传
                else if (endInfo.procedure_value == PCJobs.Enum.ProcedureValueEnum.审核)
                {
                    // 审核 and 改片 follow the same pattern as 精修: set the total, delegate to
                    // JingXiuUploadFile, and report state only on failure.
                    if (finishedInfoModels != null)
                    {
                        webApiHelper.UpdateProcTotalCount(orderNum, ((int)endInfo.procedure_value).ToString(), localCount.ToString());
                        JingXiuUploadFile uploadfile = new JingXiuUploadFile(webApiHelper);
                        var flag = uploadfile.PostUploadImg(finishedInfoModels, localPathList, endInfo.order_state, localCount,true,isContinue, customName);
                        if (!flag)
                        {
                            returnvalue = torderDirName + " 订单 上传失败，请稍后重试";
                            RedisHelper.Common.UploadJobWriteLog(returnvalue);
                            if (route_type == 1)
                                webApiHelper.ChangeState(orderNum, procedure);
                            else if (route_type == 2)
                            {
                                webApiHelper.ChangeState(orderNum, procedure);
                                webApiHelper.PostUpdateJobDtlStatus(origin_order_num, procedure);
                            }
                            return returnvalue;
                        }

                    }
                }
                //改片上传
                else if (endInfo.procedure_value == ProcedureValueEnum.改片)
                {
                    if (finishedInfoModels != null)
                    {
                        webApiHelper.UpdateProcTotalCount(orderNum, ((int)endInfo.procedure_value).ToString(), localCount.ToString());
                        JingXiuUploadFile uploadfile = new JingXiuUploadFile(webApiHelper);
                        var flag = uploadfile.PostUploadImg(finishedInfoModels, localPathList, endInfo.order_state, localCount,true, isContinue, customName);
                        if (!flag)
                        {
                            returnvalue = torderDirName + " 订单 上传失败，请稍后重试";
                            RedisHelper.Common.UploadJobWriteLog(returnvalue);
                            if (route_type == 1)
                                webApiHelper.ChangeState(orderNum, procedure);
                            else if (route_type == 2)
                            {
                                webApiHelper.ChangeState(orderNum, procedure);
                                webApiHelper.PostUpdateJobDtlStatus(origin_order_num, procedure);
                            }
                            return returnvalue;
                        }

                    }
                }
                // Reached after a successful upload, and also for procedure values that no branch
                // handles, which return without uploading anything.
                return "";


            }
            else
            {
                // An unset or missing work folder returns at once, without any server call.
                string returnvalue = "你的配置目录为空或者不存在，请修改好再提交！";
                return returnvalue;
            }

        }


      

    }
}
