/*
 * Fetches an order's fine-photo list from the web API through one shared static helper, then
 * either hands it to DownloadFile or sorts files already on disk. DownloadImg passes the whole
 * image list to DownloadFile with procedure 审核. PlateToDownloadImg builds four folder paths from
 * PCDir, order number and trimmed customer name. It picks a source folder by counting the images
 * already there, then copies or moves each plate image into a per-product subfolder. Each path
 * this class builds is checked with IsInsidePCDir before a folder or file is created, copied,
 * moved or deleted.
 */
using Newtonsoft.Json;
using PCJobs.Enum;
using PCJobs.Model;
using RedisHelper;
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PCJobs
{
    /// <summary>
    /// Downloads fine-retouched images and sorts plate images into per-product folders under the
    /// order directory.
    /// </summary>
    public class DownloadJingxiu
    {

        /// <summary>
        /// Static and created on the first constructor call only, so every later instance reuses
        /// the first host passed in.
        /// </summary>
        private static WebApiHelper webApiHelper;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DownloadJingxiu(string host)
        {
            if (webApiHelper == null) webApiHelper = new WebApiHelper(host);
        }

        /// <summary>
        /// GetFullPath resolves relative segments, so a name built from message data that climbs
        /// out is rejected. For example, with PCDir "D:\PC", the path "D:\PC\..\x" resolves to
        /// "D:\x" and returns false. The comparison ignores case.
        /// </summary>
        private static bool IsInsidePCDir(string path)
        {
            var baseDir = System.IO.Path.GetFullPath(ConfigManager.PCDir + "\\");
            return System.IO.Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false only when the API reports a nonzero code. It returns true once the
        /// download call returns, whatever it did.
        /// </summary>
        public bool DownloadImg(string order_num, string origin_order_num, OrderStateEnum order_state)
        {
            bool result = false;
            Model.GetFinePhotos photos = null;
            // The photo list is looked up by origin_order_num, while the folder and model below
            // use order_num, so the two numbers can differ.
            var r = webApiHelper.GetFinePhotos(origin_order_num);
            // A code of 0 is the only success value. Any other code returns false before a model
            // is built or anything is downloaded.
            if (r.code == 0)
                photos = r.data;
            else return result;
            var customer_name = photos.customer_name;
            // The caller's order state is stored as its int value. The procedure is fixed at 审核
            // for this path.
            var cPhotos = new Model.BeginInfoModel()
            {
                customer_name = customer_name,
                order_num = order_num,
                procedure_value = Enum.ProcedureValueEnum.审核,
                originImages = photos.originImages,
                order_state = (int)order_state
            };

            DownloadFile downloadFile = new DownloadFile(cPhotos);
            downloadFile.Download("精修图", true);
            result = true;
            return result;
        }

        public bool PlateToDownloadImg(string order_num, string origin_order_num, List<PlateToFineImageInfo> plateToFineImages)
        {
            bool result = false;
            Model.GetFinePhotos photos = null;
            // The same API call and success rule as DownloadImg. A nonzero code returns false
            // before any folder is touched.
            var r = webApiHelper.GetFinePhotos(origin_order_num);
            if (r.code == 0)
                photos = r.data;
            else return result;
            // The name is trimmed here but not in ConsumerHandler, so the two classes can build
            // different folder names for the same order.
            var customer_name = photos.customer_name?.Trim();
            // A null list becomes empty, so the expected count is 0. An existing fine-image folder
            // with no images then matches (0 == 0), and the first branch runs.
            if (photos.originImages == null) photos.originImages = new List<Model.OriginImageInfo>();

            // For example, order "A100" with customer "Li" gives PCDir\A100_Li\文件下载\ followed by
            // the 套版文件 entry of dnpairs. The other three paths differ only in the last segment and
            // in 文件下载 or 文件上传.
            var plateDirPath = ConfigManager.PCDir + "\\" + order_num + "_" + customer_name + "\\文件下载\\" + Model.DownloadFloderPath.dnpairs[(int)Enum.DownloadFloderPathEnum.套版文件];
            var originDirPath = ConfigManager.PCDir + "\\" + order_num + "_" + customer_name + "\\文件下载\\" + Model.DownloadFloderPath.dnpairs[(int)Enum.DownloadFloderPathEnum.下载原图文件];
            var downloadJingXiuFilePath = ConfigManager.PCDir + "\\" + order_num + "_" + customer_name + "\\文件下载\\" + Model.DownloadFloderPath.dnpairs[(int)Enum.DownloadFloderPathEnum.下载精修图文件];
            var uploadPlateFilePath = ConfigManager.PCDir + "\\" + order_num + "_" + customer_name + "\\文件上传\\" + Model.UploadFloderPath.uppairs[(int)Enum.UploadFloderPathEnum.上传精修图后的工程文件];
            // If any of the four folders resolves outside PCDir, the method returns false before a
            // folder is listed.
            if (!IsInsidePCDir(plateDirPath) || !IsInsidePCDir(originDirPath) || !IsInsidePCDir(downloadJingXiuFilePath) || !IsInsidePCDir(uploadPlateFilePath)) return result;

            // The source folder is chosen by which folder already holds exactly the expected
            // number of images: the fine-image folder first, then the original-image folder.
            // Otherwise the images are downloaded into the plate folder.
            var fineCount = Directory.EnumerateFiles(downloadJingXiuFilePath).Where(m => RedisHelper.Common.IsImageFile(m)).Count();
            // Directory.EnumerateFiles throws DirectoryNotFoundException when the folder is
            // absent. This count, and the upload-folder listing below, therefore need those
            // folders to exist already.
            if (fineCount == photos.originImages.Count)
            {
                // The upload folder is listed once, before the loop, and only image files are
                // kept. Every item is matched against this one snapshot.
                var uploadedFineFiles = Directory.EnumerateFiles(uploadPlateFilePath).Where(m => RedisHelper.Common.IsImageFile(m)).ToList();
            //存在及移动
            foreach (var item in plateToFineImages)
                {

                    var originOldPath = downloadJingXiuFilePath + "\\" + item.file_name;
                    // For example, line number "L0012" with product "A4" gives the subfolder
                    // "012-A4". A line number shorter than three characters makes Substring throw.
                    var finedirpath = plateDirPath + "\\" + item.origin_order_lineno.Substring(item.origin_order_lineno.Length - 3) + "-" + item.product_name;
                    var originOldPathExt = originOldPath + "." + item.file_ext;
                    var originNewPath = finedirpath + "\\" + item.file_name +"."+ item.file_ext;
                    // A path that resolves outside PCDir skips only this item. The other items are
                    // still processed.
                    if (!IsInsidePCDir(finedirpath) || !IsInsidePCDir(originOldPathExt) || !IsInsidePCDir(originNewPath)) continue;
                    if (!Directory.Exists(finedirpath)) Directory.CreateDirectory(finedirpath);
                    // When the target is missing, a matching uploaded file is copied in first, and
                    // the downloaded copy is used only when none matches. Because the target was
                    // just checked, neither copy is asked to overwrite.
                    if (!System.IO.File.Exists(originNewPath))
                    {
                        // A file in the plate upload folder with the same name, compared without
                        // case or extension, is preferred over the downloaded copy.
                        var uploadedFilePath = uploadedFineFiles.FirstOrDefault(m => Path.GetFileNameWithoutExtension(m).Equals(item.file_name, StringComparison.CurrentCultureIgnoreCase));

                        if (uploadedFineFiles.Count > 0 && uploadedFilePath != null)
                        {
                            // The copy is written under the item's own extension, whatever the
                            // uploaded file's extension is. For example, an uploaded "x.png" for
                            // an item with ext "jpg" lands as "x.jpg".
                            System.IO.File.Copy(uploadedFilePath, originNewPath);
                        }
                        else
                        {
                            if (System.IO.File.Exists(originOldPathExt))
                            {
                                System.IO.File.Copy(originOldPathExt, originNewPath);
                            }
                        }
                    }
                    else
                    {                                               
                        // When the target already exists, only a matching uploaded file replaces
                        // it. The downloaded copy never overwrites it.
                        var uploadedFilePath = uploadedFineFiles.FirstOrDefault(m => Path.GetFileNameWithoutExtension(m).Equals(item.file_name, StringComparison.CurrentCultureIgnoreCase));
                        if (uploadedFineFiles.Count>0 && uploadedFilePath!=null)
                        {                                                      
                            // The overwrite flag is set here, so an uploaded file always replaces
                            // the existing target in this branch.
                            System.IO.File.Copy(uploadedFilePath, originNewPath,true);
                        }
                    }
                }
            }
            else 
            {
                // This branch is reached when the fine-image folder is not complete. The
                // original-image folder is used as the source instead, but only if its image count
                // matches exactly.
                var originCount = Directory.EnumerateFiles(originDirPath).Where(m => RedisHelper.Common.IsImageFile(m)).Count();
                if (originCount == photos.originImages.Count)
                {
                    var uploadedFineFiles = Directory.EnumerateFiles(uploadPlateFilePath).Where(m => RedisHelper.Common.IsImageFile(m)).ToList();
                    //存在及移动
                    foreach (var item in plateToFineImages)
                    {

                        // Sources come from the original-image folder. The uploaded-file
                        // preference and overwrite rules are the same as in the fine-image branch.
                        var originOldPath = originDirPath + "\\" + item.file_name;
                        var finedirpath = plateDirPath + "\\" + item.origin_order_lineno.Substring(item.origin_order_lineno.Length - 3) + "-" + item.product_name;
                        var originOldPathExt = originOldPath + "." + item.file_ext;
                        var originNewPath = finedirpath + "\\" + item.file_name + "." + item.file_ext;
                        if (!IsInsidePCDir(finedirpath) || !IsInsidePCDir(originOldPathExt) || !IsInsidePCDir(originNewPath)) continue;
                        if (!Directory.Exists(finedirpath)) Directory.CreateDirectory(finedirpath);
                        if (!System.IO.File.Exists(originNewPath))
                        {
                            var uploadedFilePath = uploadedFineFiles.FirstOrDefault(m => Path.GetFileNameWithoutExtension(m).Equals(item.file_name, StringComparison.CurrentCultureIgnoreCase));

                            if (uploadedFineFiles.Count > 0 && uploadedFilePath != null)
                            {
                                System.IO.File.Copy(uploadedFilePath, originNewPath);
                            }
                            else
                            {
                                if (System.IO.File.Exists(originOldPathExt))
                                {
                                    System.IO.File.Copy(originOldPathExt, originNewPath);
                                }
                            }
                        }
                        else
                        {
                            var uploadedFilePath = uploadedFineFiles.FirstOrDefault(m => Path.GetFileNameWithoutExtension(m).Equals(item.file_name, StringComparison.CurrentCultureIgnoreCase));
                            if (uploadedFineFiles.Count > 0 && uploadedFilePath != null)
                            {
                                System.IO.File.Copy(uploadedFilePath, originNewPath, true);
                            }
                        }
                    }
                }
                else
                {
                    // This is reached when neither folder holds exactly the expected number of
                    // images. The model passed to DownloadFile uses procedure 套版设计 and order state
                    // 套版完成, instead of 审核 and the caller's state as in DownloadImg.
                    var cPhotos = new Model.BeginInfoModel()
                    {
                        customer_name = customer_name,
                        order_num = order_num,
                        procedure_value = Enum.ProcedureValueEnum.套版设计,
                        originImages = photos.originImages,
                        order_state = (int)OrderStateEnum.套版完成
                    };
                    DownloadFile downloadFile = new DownloadFile(cPhotos);
                    downloadFile.Download("精修图", true);
                    //存在及移动
                    foreach (var item in plateToFineImages)
                    {

                        // In this branch the source is the root of the plate folder. The upload
                        // folder is not consulted.
                        var originOldPath = plateDirPath + "\\" + item.file_name;
                        var finedirpath = plateDirPath + "\\" + item.origin_order_lineno.Substring(item.origin_order_lineno.Length - 3) + "-" + item.product_name;
                        var originOldPathExt = originOldPath + "." + item.file_ext;
                        var originNewPath = finedirpath + "\\" + item.file_name + "." + item.file_ext;
                        if (!IsInsidePCDir(finedirpath) || !IsInsidePCDir(originOldPathExt) || !IsInsidePCDir(originNewPath)) continue;
                        if (!Directory.Exists(finedirpath)) Directory.CreateDirectory(finedirpath);
                        if (!System.IO.File.Exists(originNewPath))
                        {
                            if (System.IO.File.Exists(originOldPathExt))
                            {
                                // Here the files are moved, not copied, so each is taken out of
                                // the plate folder root. If the target already exists, the source
                                // is deleted instead.
                                System.IO.File.Move(originOldPathExt, originNewPath);
                            }
                        }
                        else
                        {
                            if (System.IO.File.Exists(originOldPathExt))
                            {
                                System.IO.File.Delete(originOldPathExt);
                            }
                        }
                    }
                }
            }
            // True is returned after any branch, even when every item was skipped or no source
            // file was found. False comes only from the API code check or the folder check above.
            result = true;
            return result;
        }
    }

}
