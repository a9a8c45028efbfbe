using System;

namespace Common.Models
{
    /// <summary>
    /// Records a 360 photo's file path and optional UTC capture time, both fixed in the
    /// constructor.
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
