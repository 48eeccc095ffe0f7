/*
 * Token plus its creation and end times, all held as strings.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    public class getTokenRes
    {
        public string token { get; set; }
        public string createTime { get; set; }
        public string endTime { get; set; }
    }
}
