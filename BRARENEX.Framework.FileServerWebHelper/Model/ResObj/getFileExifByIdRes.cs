/*
 * Types for the image metadata reply of WebHelper.getFileExifById: a root object with one exif
 * property, and one small class per tag name, such as FNumber or ImageWidth. Every tag class has
 * the same single string property, value, so readings that are numbers or dates arrive as text and
 * the reader must parse them. None of these classes has behaviour, and they only hold deserialized
 * data.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    /// <summary>
    /// Root object that getFileExifById places in FileServerRessult.data.
    /// </summary>
    public class getFileExifByIdRes
    {
        public exifCls exif { get; set; }
    }
    public class ApertureValue
    {
        public string value { get; set; }
    }

    public class ExifTag
    {
        public string value { get; set; }
    }
    public class ExifVersion
    {
        public string value { get; set; }
    }
    public class Compression
    {
        public string value { get; set; }
    }
    public class JPEGInterchangeFormat
    {
        public string value { get; set; }
    }

    public class ExposureBiasValue
    {
        public string value { get; set; }
    }

    public class ExposureProgram
    {
        public string value { get; set; }
    }

    public class XPComment
    {
        public string value { get; set; }
    }

    public class MaxApertureValue
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Named DateTimeCls rather than DateTime, so it does not hide System.DateTime for code in this
    /// namespace.
    /// </summary>
    public class DateTimeCls
    {
        public string value { get; set; }
    }

    public class DateTimeOriginal
    {
        public string value { get; set; }
    }

    public class YResolution
    {
        public string value { get; set; }
    }

    public class SubSecTimeOriginal
    {
        public string value { get; set; }
    }

    public class WhiteBalance
    {
        public string value { get; set; }
    }

    public class Format
    {
        public string value { get; set; }
    }

    public class CustomRendered
    {
        public string value { get; set; }
    }

    public class ExposureMode
    {
        public string value { get; set; }
    }

    public class FocalPlaneResolutionUnit
    {
        public string value { get; set; }
    }

    public class ExposureTime
    {
        public string value { get; set; }
    }

    public class ImageWidth
    {
        public string value { get; set; }
    }

    public class FocalPlaneXResolution
    {
        public string value { get; set; }
    }

    public class Flash
    {
        public string value { get; set; }
    }

    public class FNumber
    {
        public string value { get; set; }
    }

    public class ISOSpeedRatings
    {
        public string value { get; set; }
    }

    public class JPEGInterchangeFormatLength
    {
        public string value { get; set; }
    }

    public class Make
    {
        public string value { get; set; }
    }

    public class SubSecTimeDigitized
    {
        public string value { get; set; }
    }

    public class DateTimeDigitized
    {
        public string value { get; set; }
    }

    public class ImageHeight
    {
        public string value { get; set; }
    }

    public class ShutterSpeedValue
    {
        public string value { get; set; }
    }

    public class XResolution
    {
        public string value { get; set; }
    }

    public class FocalLength
    {
        public string value { get; set; }
    }

    public class FocalPlaneYResolution
    {
        public string value { get; set; }
    }

    public class MeteringMode
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Inside this namespace the simple name Model binds to this class before the enclosing Model
    /// namespace, so code here must write that namespace out in full to reach it.
    /// </summary>
    public class Model
    {
        public string value { get; set; }
    }

    public class Software
    {
        public string value { get; set; }
    }

    public class ResolutionUnit
    {
        public string value { get; set; }
    }

    public class SceneCaptureType
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Like the other tags, the size is a string here, unlike the int size of getFileByIdRes.
    /// </summary>
    public class FileSize
    {
        public string value { get; set; }
    }

}
