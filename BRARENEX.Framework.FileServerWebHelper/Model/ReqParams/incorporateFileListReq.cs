using System.Collections.Generic;

namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    /// <summary>
    /// 文件并入文件列表操作
    /// </summary>
    public class incorporateFileListReq
    {
        /// <summary>
        /// Required 文件列表编号
        /// </summary>
        public string fileListNo { get; set; }
       
        /// <summary>
        ///  Optional 文件ID集合 文件ID集合 建立关系的文件Id集合，长度不超过50
        /// </summary>
        public List<long> fileIdList { get; set; }
        /// <summary>
        ///  Optional 更新类型，0-追加在现有文件之后 1-替换 文件列表和文件当前有关系属性 position。追加时 positio叠加 替换时 position置0 并将原 position 最大值的那条数据置0
        /// </summary>
        public int relType { get; set; }
    }
}
