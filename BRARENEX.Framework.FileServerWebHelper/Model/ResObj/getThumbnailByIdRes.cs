using System.Collections.Generic;

namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    /// <summary>
    /// Same fields as uploadFileRes, but thumbnSize and mainFileId are plain ints here, so a
    /// missing value reads as 0, not null.
    /// </summary>
    public class getThumbnailByIdRes
    {
        public long fileId { get; set; } //文件ID
        public string fileName { get; set; } //文件名
        public int type { get; set; } //文件类型
        public string oriType { get; set; } //原始文件分类
        /// <summary>
        /// Not nullable here, so an absent value is read the same as 0, the extra-small size.
        /// </summary>
        public int thumbnSize { get; set; } //最小缩略图规格 0-超小 1-小 2-中 3-大 4-超大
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
        /// <summary>
        /// A value of 0 cannot be told apart from a missing main file.
        /// </summary>
        public long mainFileId { get; set; } //主文件ID
    }
}
