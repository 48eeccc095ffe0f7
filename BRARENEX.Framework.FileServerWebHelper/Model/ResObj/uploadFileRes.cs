using System.Collections.Generic;

namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    /// <summary>
    /// Full file record; the nullable fields stay null when the service leaves them out.
    /// </summary>
    public class uploadFileRes
    {
        public long fileId { get; set; } //文件ID
        public string fileName { get; set; } //文件名
        public string oriUrl { get; set; }
        public string oriFileName { get; set; }
        public string oriFileExtension { get; set; }
        public int type { get; set; } //文件类型
        public string oriType { get; set; } //原始文件分类
        /// <summary>
        /// Nullable so that no thumbnail can be told apart from size 0, extra-small.
        /// </summary>
        public int? thumbnSize { get; set; } //最小缩略图规格 0-超小 1-小 2-中 3-大 4-超大
        public int state { get; set; } //文件状态
        public string fileExtension { get; set; } //文件扩展名
        public int size { get; set; } //文件大小
        public int ossSize { get; set; } //原图大小
        public int width { get; set; } //宽度
        public int height { get; set; } //高度
        public string md5 { get; set; } //md5值
        public string createAppId { get; set; } //创建时应用ID
        public string createTime { get; set; } //创建时间
        public string creater { get; set; } //创建者标识
        public string bucket { get; set; } //存储空间
        public string ossKey { get; set; } //对象标识
        public int uploadType { get; set; } //上传方式 0-页面上传器 1- OSS移动端直传 2- 客户端上传
        public int step { get; set; } //上传步骤
        public string url { get; set; } //对象外链URL
        /// <summary>
        /// A raw string, unlike the object-typed ext in the state requests.
        /// </summary>
        public string ext { get; set; }

        public List<fileListNoCls> fileListNos { get; set; } //文件关联业务
        /// <summary>
        /// Null when this file is itself a main file.
        /// </summary>
        public long? mainFileId { get; set; } //主文件ID

        /// <summary>
        /// Each list holds child files made from this one; any of them may be null when none were
        /// made.
        /// </summary>
        public List<sonFile> pres { get; set; }//转换文件集合
        public List<sonFile> refs { get; set; }//安全文件集合
        public List<sonFile> thumbs { get; set; }//缩略图集合
        public List<sonFile> shifts { get; set; }//切片文集集合
        public List<sonFile> shis { get; set; }//水印集合

        /// <summary>
        /// Kept as a plain int; it is the operation type carried in the object URL.
        /// </summary>
        public int action { get; set; }//枚举类型，对象URL中携带的操作类型，与字段action一致。
        public string label { get; set; } //对象URL中携带的操作类型，与字段label一致。默认值为：0
    }

    /// <summary>
    /// One link between a file and a file list; position is its order within the list.
    /// </summary>
    public class fileListNoCls
    {
        public long id { get; set; }
        public string fileListNo { get; set; }
        public long fileId { get; set; }
        public int type { get; set; }
        public string bizNo { get; set; }
        public string createTime { get; set; }
        /// <summary>
        /// Adding files puts them after the current ones; replacing resets this to 0.
        /// </summary>
        public int position { get; set; }
    }

    /// <summary>
    /// A child file such as a thumbnail or watermark copy; mainFileId points back to its parent.
    /// </summary>
    public class sonFile
    {
        public long fileId { get; set; } //文件ID
        public string fileName { get; set; } //文件名
        public int type { get; set; } //文件类型
        public string oriType { get; set; } //原始文件分类
        /// <summary>
        /// A string here, while the other classes use an int for the same code.
        /// </summary>
        public string thumbnSize { get; set; } //最小缩略图规格 0-超小 1-小 2-中 3-大 4-超大
        public int state { get; set; } //文件状态
        public string fileExtension { get; set; } //文件扩展名
        public int size { get; set; } //文件大小
        public int ossSize { get; set; } //原图大小
        public int width { get; set; } //宽度
        public int height { get; set; } //高度
        public string md5 { get; set; } //md5值
        public string createAppId { get; set; } //创建时应用ID
        public string createTime { get; set; } //创建时间
        public string creater { get; set; } //创建者标识
        public string bucket { get; set; } //存储空间
        public string ossKey { get; set; } //对象标识
        public int uploadType { get; set; } //上传方式 0-页面上传器 1- OSS移动端直传 2- 客户端上传
        public int step { get; set; } //上传步骤
        public string url { get; set; } //对象外链URL

        public List<fileListNoCls> fileListNos { get; set; } //文件关联业务
        public long? mainFileId { get; set; } //主文件ID
    }
}
