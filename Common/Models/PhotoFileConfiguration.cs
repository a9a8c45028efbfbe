namespace Common.Models
{
    /// <summary>
    /// Holds settable defaults: a square photo side of 1024 and an Android JPEG setting of 85.
    /// </summary>
    public static class PhotoFileConfiguration
    {
        public static int QuadraticPhotoSideLength { get; set; } = 1024;

        public static int JpegCompression_Android { get; set; } = 85;
    }
}
