/*
 * One page of uploaded-file records, with total count, page size, total pages and current page.
 */
using System.Collections.Generic;

namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    public class uploadFilePager
    {
        public int totalCount { get; set; }  //总记录数
        public int pageSize { get; set; } //每页记录数
        public int totalPage { get; set; }  //总页数
        public int currPage { get; set; }  //当前页数
        public List<uploadFileRes> list { get; set; }  //列表数据
    }
}
