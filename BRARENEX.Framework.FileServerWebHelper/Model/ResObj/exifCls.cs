/*
 * Holds the image metadata for one file, one property per tag. The tags run from aperture,
 * exposure, flash and metering settings to camera make, model, software, timestamps, resolution
 * and image size. The class has no logic: every property is a plain settable reference to a
 * separately declared type.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model.ResObj
{
    public class exifCls
    {
        /// <summary>
        /// Each property is typed by a class of the same name, which C# allows because a name that
        /// is both the property and its type resolves by context.
        /// </summary>
        public ApertureValue ApertureValue { get; set; } 
        public ExifTag ExifTag { get; set; } 
        public ExifVersion ExifVersion { get; set; } 
        public Compression Compression { get; set; } 
        public JPEGInterchangeFormat JPEGInterchangeFormat { get; set; } 
        public ExposureBiasValue ExposureBiasValue { get; set; } 
        public ExposureProgram ExposureProgram { get; set; } 
        public XPComment XPComment { get; set; } 
        public MaxApertureValue MaxApertureValue { get; set; } 
        /// <summary>
        /// Only this property's type breaks the same-name pattern: the Cls suffix keeps a class
        /// named DateTime out of this namespace, where it would shadow System.DateTime.
        /// </summary>
        public DateTimeCls DateTime { get; set; } 
        public DateTimeOriginal DateTimeOriginal { get; set; } 
        public YResolution YResolution { get; set; } 
        public SubSecTimeOriginal SubSecTimeOriginal { get; set; } 
        public WhiteBalance WhiteBalance { get; set; } 
        /// <summary>
        /// Format and FileSize, below, sit beside standard EXIF and TIFF tag names.
        /// </summary>
        public Format Format { get; set; } 
        public CustomRendered CustomRendered { get; set; } 
        public ExposureMode ExposureMode { get; set; } 
        public FocalPlaneResolutionUnit FocalPlaneResolutionUnit { get; set; } 
        public ExposureTime ExposureTime { get; set; } 
        public ImageWidth ImageWidth { get; set; } 
        public FocalPlaneXResolution FocalPlaneXResolution { get; set; } 
        public Flash Flash { get; set; } 
        public FNumber FNumber { get; set; } 
        public ISOSpeedRatings ISOSpeedRatings { get; set; } 
        public JPEGInterchangeFormatLength JPEGInterchangeFormatLength { get; set; } 
        public Make Make { get; set; } 
        public SubSecTimeDigitized SubSecTimeDigitized { get; set; } 
        public DateTimeDigitized DateTimeDigitized { get; set; } 
        public ImageHeight ImageHeight { get; set; } 
        public ShutterSpeedValue ShutterSpeedValue { get; set; } 
        public XResolution XResolution { get; set; } 
        public FocalLength FocalLength { get; set; } 
        public FocalPlaneYResolution FocalPlaneYResolution { get; set; } 
        public MeteringMode MeteringMode { get; set; } 
        public Model Model { get; set; } 
        public Software Software { get; set; } 
        public ResolutionUnit ResolutionUnit { get; set; } 
        public SceneCaptureType SceneCaptureType { get; set; } 
        public FileSize FileSize { get; set; } 
    }
}
