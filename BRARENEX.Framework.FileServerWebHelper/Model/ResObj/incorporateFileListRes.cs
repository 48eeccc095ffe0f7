/*
 * Result code and message returned after adding files to a list.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    public class incorporateFileListRes
    {
        public int resultCode { get; set; }
        public string msg { get; set; }
    }
}
