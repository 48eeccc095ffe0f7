/*
 * Seven holder types each wrap one string property named value, so every image attribute,
 * including dimensions, resolutions and file size, is kept as text rather than a number.
 */
using Newtonsoft.Json;
using RestSharp;

namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    public class YResolutionCls
    {
        public string value { get; set; }
    }

    public class FormatCls
    {
        public string value { get; set; }
    }

    public class ImageHeightCls
    {
        /// <summary>
        /// Callers must parse this before doing arithmetic with it, and it stays null if never set.
        /// </summary>
        public string value { get; set; }
    }

    public class XResolutionCls
    {
        public string value { get; set; }
    }

    public class ImageWidthCls
    {
        public string value { get; set; }
    }

    public class ResolutionUnitCls
    {
        public string value { get; set; }
    }

    public class FileSizeCls
    {
        public string value { get; set; }
    }
}
