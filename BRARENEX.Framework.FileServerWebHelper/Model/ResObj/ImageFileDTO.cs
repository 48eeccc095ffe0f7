/*
 * One file entry in an image callback: file and main-file IDs as strings, the original URL, large,
 * middle and small URLs, and free-form extension data.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    public class ImageFileDTO
    {
        public string FileId { get; set; }
        public string FileName { get; set; }
        public string MainFileId { get; set; }
        public string Url { get; set; }
        public string LargeUrl { get; set; }
        public string MiddleUrl { get; set; }
        public string SmallUrl { get; set; }
        public object FileExt { get; set; }
    }
}
