/*
 * Wraps remote HTTP endpoints as blocking methods that jobs call to report processing progress,
 * upload result images and fetch photo data and file-server tokens. Three shared static clients
 * are created by the first constructor call: one for the office-management API at the host passed
 * in, one for the XPPT server URL from configuration, and a file-server helper. Most methods build
 * a string or object argument dictionary, post it through one of these clients and block on the
 * task until the result is deserialized. ChangeState combines two calls, and token retrieval tries
 * the XPPT server before falling back to the file-server helper.
 */
using FluentFTP;
using BRARENEX.Framework.FileServerWebHelper;
using BRARENEX.Framework.FileServerWebHelper.Model;
using BRARENEX.Framework.FileServerWebHelper.Model.ReqParams;
using BRARENEX.Framework.FileServerWebHelper.Model.ResObj;
using Newtonsoft.Json;
using PCJobs.Enum;
using PCJobs.Model;
using RedisHelper;
using RestSharp;
using System;
using System.Collections.Generic;

namespace PCJobs
{
    /// <summary>
    /// Instances hold no state of their own, so every instance shares the static clients set up by
    /// whichever constructor call ran first.
    /// </summary>
    public class WebApiHelper
    {
        /// <summary>
        /// Client for the office-management endpoints (api/OfficeManagmentApi/...), built from the
        /// host given to the first constructor call.
        /// </summary>
        private static RestClientHelper _clientApiHelper;
        /// <summary>
        /// 多劢定制WebAPI操作
        /// </summary>
        private static RestClientHelper _diyclientApiHelper;
        /// <summary>
        /// 小品拍摄WebAPI操作
        /// </summary>
        private static RestClientHelper _xpptclientApiHelper;
        /// <summary>
        /// File-server helper used for token fallback and plain file uploads; it points at
        /// ConfigManager.FileServerHost.
        /// </summary>
        private static WebHelper _fileHelper;
        /// <summary>
        /// Each client is created only while its field is still null, so a host passed to a later
        /// instance is ignored and the first host stays in use for the process.
        /// </summary>
        public WebApiHelper(string host)
        {
            if (_clientApiHelper == null)
            {
                _clientApiHelper = new RestClientHelper(host);
            }

            // The XPPT client reads its URL from configuration rather than from the host argument.
            if (_xpptclientApiHelper == null)
            {
                _xpptclientApiHelper = new RestClientHelper(PCJobs.ConfigManager.XPPT_SERVER_URL);
            }

            if (_fileHelper == null)
            {
                _fileHelper = new WebHelper(ConfigManager.FileServerHost);
            }
        }

        /// <summary>
        /// 转档调色端上传图片（推送PDF时调用的）
        /// </summary>
        /// <param name="OrderNum"></param>
        /// <param name="path"></param>
        /// <param name="pdfName"></param>
        /// <returns></returns>
        public ApiResult<PCJobs.Model.UploadImageModel> UploadZDImage2(string OrderNum, string path,string pdfName)
        {
            // The log line records only the order number and path, not the file name that is sent.
            Common.CloudLog("转档调色上传图片接口参数：" +
                "OrderNum:" + OrderNum +
                ",path:" + path);
            var requestUrl = "api/OfficeManagmentApi/UploadImageZD";

            List<Parameter> listPars = new List<Parameter>()
            {
                new Parameter("OrderNum",OrderNum,ParameterType.GetOrPost)
            };
            // Strips every "_mt" from the upload name, e.g. "A123_mt.pdf" becomes "A123.pdf"; a
            // null name stays null instead of throwing.
            pdfName = pdfName?.Replace("_mt", "");
            // Blocks on the async upload, so any transport or deserialization exception reaches
            // the caller, because this overload has no try/catch.
            var data = _clientApiHelper.UploadFile <ApiResult<PCJobs.Model.UploadImageModel>>(requestUrl, pdfName,path, listPars).GetAwaiter().GetResult();
            string msg = JsonConvert.SerializeObject(data);
            Common.CloudLog("转档调色上传图片接口返回：" + msg);
            return data;
        }
        /// <summary>
        /// 上传图片接口V2(自定义返回体)
        /// </summary>
        /// <param name="queueV2Arg"></param>
        /// <param name="OrderNum">订单号</param>
        /// <param name="path"></param>
        /// <param name="pdfName">压缩包名称（PDF没有压缩包）</param>
        /// <returns></returns>
        public ApiResult<PCJobs.Model.UploadImageModel> UploadZDImage2(PCJobs.Model.InsertCorrectQueueV2Arg queueV2Arg, string OrderNum, string path, string pdfName)
        {
            // Created before the try so the catch block has an object to fill in when the upload
            // never assigns a result.
            var data = new ApiResult<PCJobs.Model.UploadImageModel>();
            try
            {
                Common.CloudLog("转档调色上传图片接口参数：" +
                "OrderNum:" + OrderNum +
                ",path:" + path);
                var requestUrl = "api/OfficeManagmentApi/UploadImageZD";
                pdfName = pdfName?.Replace("_mt", "");
                // Besides the order number, every property of queueV2Arg is sent as a form field;
                // a null queueV2Arg throws here and is reported through the catch as code 1.
                List<Parameter> listPars = new List<Parameter>()
                {
                    new Parameter("OrderNum",OrderNum,ParameterType.GetOrPost),
                    new Parameter("APIAccessToken",queueV2Arg.APIAccessToken,ParameterType.GetOrPost),
                    new Parameter("file_id",queueV2Arg.file_id,ParameterType.GetOrPost),
                    new Parameter("file_list_no",queueV2Arg.file_list_no,ParameterType.GetOrPost),
                    new Parameter("new_name",pdfName,ParameterType.GetOrPost),
                    new Parameter("origin_order_no",queueV2Arg.origin_order_no,ParameterType.GetOrPost),
                    new Parameter("task_id",queueV2Arg.task_id,ParameterType.GetOrPost),
                    new Parameter("ref_ori_file_id",queueV2Arg.ref_ori_file_id,ParameterType.GetOrPost),
                };

                 data = _clientApiHelper.UploadFile<ApiResult<PCJobs.Model.UploadImageModel>>(requestUrl, pdfName, path, listPars).GetAwaiter().GetResult();
                string msg = JsonConvert.SerializeObject(data);
                Common.CloudLog("转档调色上传图片接口返回：" + msg);
                return data;

            }
            catch(System.Exception ex)
            {
                // Failures are returned rather than thrown: code 1 plus the exception message and
                // stack trace, so callers must check code instead of catching.
                data.code = 1;
                data.msg = ex.Message + "   " + ex.StackTrace;
                return data;
            }
        }
        /// <summary>
        /// 修改订单状态
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="procedure_state">转档之类（调1），精修（调2），审核（调成3，复审）</param>
        public void ChangeState(string orderNum, ProcedureValueEnum procedure_state)
        {

            // The order-state code depends on the stage: 转档 sets "30", 精修 sets "50" and 审核 sets
            // "80". Any other enum value makes no call at all.
            if (procedure_state == ProcedureValueEnum.转档)
            {
                // The procedure record is updated before the order state. The return codes of both
                // calls are ignored, so a failed first call does not stop the second.
                this.UpdateProcedureState(orderNum, 0, 2, (int)procedure_state);
                this.UpdateOrderState(orderNum, "30");
            }
            else if (procedure_state == ProcedureValueEnum.精修)
            {
                this.UpdateProcedureState(orderNum, 0, 2, (int)procedure_state);
                this.UpdateOrderState(orderNum, "50");
            }
            else if (procedure_state == ProcedureValueEnum.审核)
            {
                // Only the review stage marks is_download as 1; the two earlier stages send 0.
                // client_proc_sync is 2 in every branch.
                this.UpdateProcedureState(orderNum, 1, 2, (int)procedure_state);
                this.UpdateOrderState(orderNum, "80");
            }
           
        }

        /// <summary>
        /// Posts the download and procedure flags as strings and returns only the API's code field,
        /// dropping any message.
        /// </summary>
        public int UpdateProcedureState(string order_num, int is_download, int client_proc_sync, int? procedure_value)
        {
            var args = new Dictionary<string, string>();
            args.Add("order_num", order_num);
            args.Add("is_download", is_download.ToString());
            args.Add("client_proc_sync", client_proc_sync.ToString());
            // A null procedure_value is sent as an empty string; otherwise its number is sent,
            // e.g. 2 becomes "2".
            args.Add("procedure_value", procedure_value==null?"": procedure_value.HasValue ? procedure_value.Value.ToString() : null);

            var requestUrl = "api/OfficeManagmentApi/UpdateDownloadState";
            // PostApiResultAsync<string> is awaited synchronously, and code is read from the
            // result without a null check.
            var data = _clientApiHelper.PostApiResultAsync<string>(requestUrl, args).GetAwaiter().GetResult();
             return data.code;
        }
        /// <summary>
        /// Sets the order's state code string, such as the "30"/"50"/"80" values chosen in
        /// ChangeState, and returns the API code.
        /// </summary>
        public int UpdateOrderState(string order_num, string order_state)
        {
            var args = new Dictionary<string, string>();
            args.Add("order_num", order_num);
            args.Add("order_state", order_state);
            var requestUrl = "api/OfficeManagmentApi/UpdateOrderState";
            var data = _clientApiHelper.PostApiResultAsync<string>(requestUrl, args).GetAwaiter().GetResult();
             return data.code;
        }
        /// <summary>
		/// 转档完成后接口传参数（顺便传了下转档计费的张数）
		/// </summary>
		/// <param name="order_num"></param>
		/// <param name="procedure_value"></param>
		/// <param name="actual_schedule_count"></param>
		/// <returns></returns>
		public ApiResult<string> UpdateActualScheduleCount(string order_num, string procedure_value,string actual_schedule_count)
        {
            // All three values are passed to the server as given, with no parsing or checks on the
            // client side.
            var args = new Dictionary<string, string>();
            args.Add("order_num", order_num);
            args.Add("procedure_value", procedure_value);
            args.Add("actual_schedule_count", actual_schedule_count);
            var requestUrl = "api/OfficeManagmentApi/UpdateActualScheduleCount";
            var data = _clientApiHelper.PostApiResultAsync<string>(requestUrl, args).GetAwaiter().GetResult();
            return data;
        }

         /// <summary>
         /// Sends the same three fields as UpdateActualScheduleCount but to the
         /// UpdateProcTotalCount endpoint.
         /// </summary>
         public ApiResult<string> UpdateProcTotalCount(string order_num, string procedure_value, string actual_schedule_count)
        {
            var args = new Dictionary<string, string>();
            args.Add("order_num", order_num);
            args.Add("procedure_value", procedure_value);
            args.Add("actual_schedule_count", actual_schedule_count);
            var requestUrl = "api/OfficeManagmentApi/UpdateProcTotalCount";
            var data = _clientApiHelper.PostApiResultAsync<string>(requestUrl, args).GetAwaiter().GetResult();
            return data;
        }

        /// <summary>
        /// The single argument is forwarded under the key galsavanPhotosParam, unchanged.
        /// </summary>
        public ApiResult<List<GetCPhotosModel>> GetGalsavanPhotos(string GalsavanPhotosparams)
        {
            var args = new Dictionary<string, string>();
            args.Add("galsavanPhotosParam", GalsavanPhotosparams);
            var requestUrl = "api/OfficeManagmentApi/GetGalsavanPhotos";
            var data = _clientApiHelper.PostApiResultAsync<List<GetCPhotosModel>>(requestUrl, args).GetAwaiter().GetResult();
            return data;
        }

        /// <summary>
        /// exceptFilenames is sent as one string, so any list of names to exclude has to be joined
        /// by the caller in the form the server expects.
        /// </summary>
        public ApiResult<int> GetImGalsavanImgCount(string order_num, string exceptFilenames)
        {
            var args = new Dictionary<string, string>();
            args.Add("order_num", order_num);
            args.Add("exceptFilenames", exceptFilenames);

            var requestUrl = "api/OfficeManagmentApi/GetImGalsavanImgCount";
            var data = _clientApiHelper.PostApiResultAsync<int>(requestUrl, args).GetAwaiter().GetResult();
            return data;
        }

        /// <summary>
        /// Returns the whole ApiResult so callers can check code before reading the fine-photo
        /// data.
        /// </summary>
        public ApiResult<GetFinePhotos> GetFinePhotos(string order_num)
        {
            var args = new Dictionary<string, string>();
            args.Add("order_num", order_num); 
            var requestUrl = "api/OfficeManagmentApi/GetFinePhotos";
            var data = _clientApiHelper.PostApiResultAsync<GetFinePhotos>(requestUrl, args).GetAwaiter().GetResult();
            return data;
        }
        /// <summary>
        /// Fetches the correction real-state record for one order through the office-management
        /// client.
        /// </summary>
        public ApiResult<image_correct_realstate_model> GetCorrectRealstate(string order_num)
        {
            var args = new Dictionary<string, string>();
            args.Add("order_num", order_num);
            var requestUrl = "api/OfficeManagmentApi/GetCorrectRealstate";
            var data = _clientApiHelper.PostApiResultAsync<image_correct_realstate_model>(requestUrl, args).GetAwaiter().GetResult();
            return data;
        }


        #region 文件服务中心

        /// <summary>
        /// 获取文件服务中心Token
        /// </summary>
        /// <param name="accessKey">图片：avatar、日常：daily</param>
        /// <returns></returns>
        public FileServerRessult<getTokenRes> GetFileServerToken(string accessKey = "")
        {
            // accessKey goes into the query string as given, so an empty key is sent as
            // "accessKey=" on this first attempt.
            var requestUrl = $"/api/FileServerCenterApi/GetToken?accessKey={accessKey}";
            var data = _xpptclientApiHelper.GetApiResultAsync<string>(requestUrl).GetAwaiter().GetResult();
            // Code 0 from the XPPT server counts as success. Its raw token string is repackaged in
            // the file-server response shape with code 200, success true and an end time two hours
            // after the local current time.
            if (data.code == 0)
            {
                var result = new FileServerRessult<getTokenRes>
                {
                    code = 200,
                    data = new getTokenRes
                    {
                        token = data.data,
                        endTime = DateTime.Now.AddHours(2).ToString()
                    },
                    success = true,
                    msg = "OK"
                };
                return result;
            }
            else
            {
                // In the fallback, an empty or null key is replaced by the configured default key
                // before the file-server helper is asked for a token.
                if (string.IsNullOrEmpty(accessKey))
                {
                    accessKey = ConfigManager.FileServerAccessKey;
                }
                return _fileHelper.getToken(new getTokenReq
                {
                    accessKey = accessKey
                }).GetAwaiter().GetResult();
            }
            
        }

        /// <summary>
        /// Synchronous pass-through to the file-server helper's upload; headerToken is expected to
        /// come from GetFileServerToken.
        /// </summary>
        public FileServerRessult<uploadFileRes> uploadFile(uploadFileReq req, string filePath, string headerToken)
        {
            return _fileHelper.uploadFile(req, filePath, headerToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Uploads through HttpHelper straight to the file server's upload path instead of through
        /// WebHelper, and parses the reply into uploadFileRes1.
        /// </summary>
        public FileServerRessult<PCJobs.Model.uploadFileRes1> uploadFile2(uploadFileReq req, string filePath, string headerToken)
        {
            string url = ConfigManager.FileServerHost + "/sign/file/upload/uploadFile";

            // The multipart file name is taken from req.fileName, not from filePath.
            var res = HttpHelper.Uploadfile<uploadFileReq>(req, url, filePath, req.fileName, headerToken).GetAwaiter().GetResult();
            // A blank or whitespace response gives a default result object rather than an
            // exception, so its fields keep their default values.
            if (string.IsNullOrWhiteSpace(res))
                return new FileServerRessult<uploadFileRes1>();
            return JsonConvert.DeserializeObject<FileServerRessult<uploadFileRes1>>(res);
        }

        /// <summary>
        /// 创建精修分享对象
        /// </summary>
        /// <param name="biz_no"></param>
        /// <param name="origin_order_no"></param>
        /// <param name="token"></param>
        /// <param name="biz_type"></param>
        /// <param name="create_user_name"></param>
        /// <returns></returns>
        public ApiResult<createFileListRes> CreateFileList(string biz_no, string origin_order_no, string token, int biz_type, string create_user_name)
        {
            // biz_type is sent as its decimal string; token is passed in the form body instead of
            // as a header.
            var args = new Dictionary<string, string>();
            args.Add("biz_no", biz_no);
            args.Add("origin_order_no", origin_order_no);
            args.Add("token", token);
            args.Add("biz_type", biz_type.ToString());
            args.Add("create_user_name", create_user_name);
            // Creating the file list goes through the XPPT client, not the file-server helper.
            var requestUrl = "/api/FileServerCenterApi/CreateFileList";
            var data = _xpptclientApiHelper.PostApiResultAsync<createFileListRes>(requestUrl, args).GetAwaiter().GetResult();
            return data;
        }

        #endregion


        #region 小品拍摄相关接口

        public ApiResult<bool> UploadFineImageInfo(int BusinessType, string BusinessOrderNo, List<PCJobs.Model.BasicFileInfoViewModel> ImageInfos)
        {
            // Uses object values so the ImageInfos list is sent as structured data instead of a
            // string.
            var args = new Dictionary<string, object>();
            args.Add("BusinessType", BusinessType);
            args.Add("BusinessOrderNo", BusinessOrderNo);
            args.Add("ImageInfos", ImageInfos);
            var requestUrl = "/api/CorrectTask/UploadFineImageInfo";
            var data = _xpptclientApiHelper.PostApiResultAsync<bool>(requestUrl, args).GetAwaiter().GetResult();
            return data;
        }
        public ApiResult<bool> PostUpdateJobDtlStatus(string OriginOrderNum, ProcedureValueEnum OrderProcedureValue)
        {
            var args = new Dictionary<string, object>();
            args.Add("OriginOrderNum", OriginOrderNum);
            // The procedure enum is sent as its integer value, matching the cast used in
            // ChangeState.
            args.Add("OrderProcedureValue", (int)OrderProcedureValue);
            var requestUrl = "/api/HPWebApi/PostUpdateJobDtlStatus";
            var data = _xpptclientApiHelper.PostApiResultAsync<bool>(requestUrl, args).GetAwaiter().GetResult();
            return data;
        }

        #endregion 
    }
}
