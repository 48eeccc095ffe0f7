/*
 * Request body giving a file's MD5 hash and byte size, both as strings.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model.ReqParams
{
    public class checkFileReq
    {
        public string md5 { get; set; } //文件MD5值
        public string size { get; set; } //文件大小（字节）
    }
}
