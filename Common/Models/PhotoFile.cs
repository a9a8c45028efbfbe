namespace Common.Models
{
    /// <summary>
    /// A photo taken or picked on the device, kept as a file with a thumbnail.
    /// </summary>
    public class PhotoFile
    {
        public string ImageFilePath { get; set; }

        public string ThumbnailPath { get; set; }

        public string Caption { get; set; }
    }
}
