using System.Collections.Generic;

namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    /// <summary>
    /// Creates a file list and may link files to it right away.
    /// </summary>
    public class createFileListReq
    {
        /// <summary>
        /// Required  文件列表创建者
        /// </summary>
        public string creater { get; set; }
        /// <summary>
        /// Optional 调用方业务Id
        /// </summary>
        public string bizNo { get; set; }
        /// <summary>
        /// Optional 建立关系的文件Id集合，长度不超过50
        /// </summary>
        public List<long> fileIdList { get; set; }
    }
}
