/*
 * Describes one stored file as read from the server, with the files attached to it in sonFiles.
 * The nested sonFile repeats the outer fields except sonFiles itself, so the nesting is only one
 * level deep.
 */
using System.Collections.Generic;

namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    /// <summary>
    /// 查询文件列表的文件信息返回VO
    /// </summary>
    public class getFileByIdRes
    {
        public long fileId { get; set; }
        public string fileName { get; set; }
        public int type { get; set; }
        public string oriType { get; set; }
        public int thumbnSize { get; set; }
        public int state { get; set; }
        public string fileExtension { get; set; }
        /// <summary>
        /// size and ossSize are int, so the largest value they can hold is 2,147,483,647.
        /// </summary>
        public int size { get; set; }
        public int ossSize { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public string md5 { get; set; }
        public string createAppId { get; set; }
        public string createTime { get; set; }
        public string creater { get; set; }
        public int uploadType { get; set; }
        public int step { get; set; }
        public string url { get; set; }
        public long mainFileId { get; set; }
        public List<sonFile> sonFiles { get; set; }

        /// <summary>
        /// Declared inside getFileByIdRes, so its full name is getFileByIdRes.sonFile.
        /// </summary>
        public class sonFile
        {
            public long fileId { get; set; }
            public string fileName { get; set; }
            public int type { get; set; }
            public string oriType { get; set; }
            /// <summary>
            /// thumbnSize is a string here but an int in the outer class, so copying between the
            /// two needs a conversion.
            /// </summary>
            public string thumbnSize { get; set; }
            public int state { get; set; }
            public string fileExtension { get; set; }
            public int size { get; set; }
            public int ossSize { get; set; }
            public int width { get; set; }
            public int height { get; set; }
            public string md5 { get; set; }
            public string createAppId { get; set; }
            public string createTime { get; set; }
            public string creater { get; set; }
            public int uploadType { get; set; }
            public int step { get; set; }
            public string url { get; set; }
            public long mainFileId { get; set; }
        }
    }
}
