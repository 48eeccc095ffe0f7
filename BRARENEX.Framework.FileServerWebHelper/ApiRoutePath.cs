namespace BRARENEX.Framework.FileServerWebHelper
{
    /// <summary>
    /// The members are static properties with public setters, not constants, so an assignment
    /// anywhere in the process changes the route for every WebHelper instance. Each call reads its
    /// path when it runs, so a change applies from the next request on.
    /// </summary>
    public class ApiRoutePath
    {
        #region  AUTH
        /// <summary>
        /// 获取token
        /// </summary>
        public static string getToken { get; set; } = "/anon/file/auth/getToken";
        #endregion


        #region FILEREL

        /// <summary>
        /// 创建附件列表
        /// </summary>
        public static string createFileList { get; set; } = "/sign/file/fileRel/createFileList";

        /// <summary>
        /// 将附件列表与业务数据建立关联
        /// </summary>
        public static string incorporateFileList { get; set; } = "/sign/file/fileRel/incorporateFileList";

        #endregion

        #region  UPLOAD
        /// <summary>
        /// 上传附件
        /// </summary>
        public static string uploadFile { get; set; } = "/sign/file/upload/uploadFile";

        /// <summary>
        /// 通过fileid拷贝附件
        /// </summary>
        public static string copyFileById { get; set; } = "/sign/file/upload/copyFileById";

        /// <summary>
        /// 通过MD5拷贝附件
        /// </summary>
        public static string copyFileByMd5 { get; set; } = "/sign/file/upload/copyFileByMd5";

        /// <summary>
        /// 检查文件是否存在
        /// </summary>
        public static string checkFile { get; set; } = "/sign/file/upload/checkFile";

        #endregion

        #region  LISTFILE

        /// <summary>
        /// 通过fileId查询附件
        /// </summary>
        public static string getFileById { get; set; } = "/sign/file/listFile/getFileById";

        /// <summary>
        /// 通过fileId批量查询附件
        /// </summary>
        public static string getFileByIdS { get; set; } = "/sign/file/listFile/getFileByIdS";
        /// <summary>
        /// 通过fileId 获取图片类型附件的图片信息
        /// </summary>
        public static string getFileExifById { get; set; } = "/sign/file/listFile/getFileExifById";
        /// <summary>
        /// 通过fileId 获取图片类型附件的缩略图信息
        /// </summary>
        public static string getThumbnailById { get; set; } = "/sign/file/listFile/getThumbnailById";
        /// <summary>
        /// 通过listNo查询附件
        /// </summary>
        public static string getFileByListNo { get; set; } = "/sign/file/listFile/getFileByListNo";

        /// <summary>
        /// 通过listNo和key 查询附件
        /// </summary>
        public static string getFileByKey { get; set; } = "/sign/file/listFile/getFileByKey";

        #endregion

        #region DEALFILE

        /// <summary>
        /// 通过fileId修改文件状态
        /// </summary>
        public static string updateStateByIds { get; set; } = "/sign/file/dealFile/updateStateByIds";

        /// <summary>
        /// 通过listNo修改文件状态
        /// </summary>
        public static string updateStateByListNo { get; set; } = "/sign/file/dealFile/updateStateByListNo";

        /// <summary>
        /// 通过fileid修改文件所在的文件夹的状态
        /// </summary>
        public static string synchStateByIds { get; set; } = "/sign/file/dealFile/synchStateByIds";

        /// <summary>
        /// 通过listNo修改文件所在的文件夹的状态
        /// </summary>
        public static string synchStateByListNo { get; set; } = "/sign/file/dealFile/synchStateByListNo";

        #endregion
    }
}
