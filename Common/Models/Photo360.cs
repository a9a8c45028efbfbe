using System;

namespace Common.Models
{
    /// <summary>
    /// A 360° photo picked on the device.
    /// </summary>
    public class Photo360
    {
        public Photo360(string filePath, DateTime? capturedAtUtc)
        {
            FilePath = filePath;
            CapturedAtUtc = capturedAtUtc;
        }

        public string FilePath { get; }

        public DateTime? CapturedAtUtc { get; }
    }
}
