/*
 * Checks whether enough retouch source images are already in an order's local download folder, and
 * fetches more through a shared web API helper when they are not. DownloadImg builds the order's
 * folder paths, counts local images against a target, and then either requests the missing photos
 * and reports a new count, or marks the procedure state and grants permission. GetGalsavanCount
 * asks the backend how many originals it holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using PCJobs.Model;
using RedisHelper;

namespace PCJobs
{
    public class DownloadGalsavan
    {
        /// <summary>
        /// Static, so every instance shares one helper; only the first constructor call creates it,
        /// and hosts passed to later instances are ignored.
        /// </summary>
        static WebApiHelper webApiHelper;
        public DownloadGalsavan(string host)
        {
            if (webApiHelper == null)
                webApiHelper = new WebApiHelper(host);
        }


        /// <summary>
        /// 下载权限(true 可以下载 false 不能下载)
        /// </summary>
        public bool DownloadImg(string order_num, string origin_order_num, string customer_name, int targetCount)
        {
            bool result = false;
            string customStr = customer_name ?? "";
            // A null or blank name adds no suffix; a name like "Li" gives a folder such as
            // "A100_Li".
            customStr = string.IsNullOrWhiteSpace(customStr) ? "" : ("_" + customStr);
            var chuxiuFilePath = ConfigManager.PCDir + "\\" + order_num + customStr + "\\文件下载\\" + DownloadFloderPath.dnpairs[(int)Enum.ProcedureValueEnum.精修];
            if (!Directory.Exists(chuxiuFilePath))
            {
                Directory.CreateDirectory(chuxiuFilePath);
            }

            // Both upload folders are created up front, even though this method only reads from
            // the download folder.
            var upFineFilePath = ConfigManager.PCDir + "\\" + order_num + customStr + "\\文件上传\\" + UploadFloderPath.uppairs[(int)Enum.ProcedureValueEnum.精修];
            if (!Directory.Exists(upFineFilePath))
            {
                Directory.CreateDirectory(upFineFilePath);
            }

            var upReviseFilePath = ConfigManager.PCDir + "\\" + order_num + customStr + "\\文件上传\\" + UploadFloderPath.uppairs[(int)Enum.ProcedureValueEnum.审核];
            if (!Directory.Exists(upReviseFilePath))
            {
                Directory.CreateDirectory(upReviseFilePath);
            }

            var imgs = Directory.EnumerateFiles(chuxiuFilePath).ToList();
            // Only image files count, so other files in the folder never satisfy the target.
            imgs = imgs.Where(m => Common.IsImageFile(m)).ToList();
            var imgsName = imgs.ConvertAll(m => Path.GetFileNameWithoutExtension(m));
            if (imgs.Count < targetCount)
            {
                // The names of images already present, without extensions, are sent so that those
                // photos can be excluded from the response.
                var chuxiudIds = string.Join(",", imgsName);

                List<object> getCPhotosParams = new List<object>();
                getCPhotosParams.Add(new
                {
                    order_num = origin_order_num,
                    has_ids = chuxiudIds
                });
                var apiParam = JsonConvert.SerializeObject(getCPhotosParams);
                Common.DownloadLog("获取初修地址的接口参数：" + apiParam);
                var photosResult = webApiHelper.GetGalsavanPhotos(apiParam);
                Common.DownloadLog("获取初修地址的返回：" + JsonConvert.SerializeObject(photosResult));
                BeginInfoModel bm = new BeginInfoModel
                {
                    customer_name = customer_name,
                    order_num = order_num,
                    procedure_value = Enum.ProcedureValueEnum.精修,
                    originImages = photosResult.data?.FirstOrDefault()?.originImages,
                };
                DownloadFile file = new DownloadFile(bm);
                file.Download("初修图", false);

                // The new count is local images plus those just returned; for example, 3 local and
                // 5 returned reports 8, and a response without images adds none.
                var targetDnCount = imgsName.Count + (bm.originImages?.Count ?? 0);
                // The result is not checked, and the method still returns false, so permission is
                // granted only on a later call once enough images exist.
                var updateResult = webApiHelper.UpdateActualScheduleCount(order_num, "30", targetDnCount.ToString());
            }
            else
            {
                // Reaching or exceeding targetCount grants permission; a targetCount of zero or
                // less always lands here.
                result = true;
                webApiHelper.UpdateProcedureState(order_num, 0, 2, (int)Enum.ProcedureValueEnum.精修);

            }

            return result;


        }
        /// <summary>
        /// 后台已经保存了几张原片
        /// </summary>
        public int GetGalsavanCount(string order_num)
        {
            var countResult = webApiHelper.GetImGalsavanImgCount(order_num, "");
            return countResult.data;
        }
    }
}
