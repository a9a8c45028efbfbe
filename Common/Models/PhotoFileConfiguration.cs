namespace Common.Models
{
    /// <summary>
    /// How photos are stored: the longest side they are scaled down to, and the JPEG quality on Android.
    /// </summary>
    public static class PhotoFileConfiguration
    {
        public static int QuadraticPhotoSideLength { get; set; } = 1024;

        public static int JpegCompression_Android { get; set; } = 85;
    }
}
