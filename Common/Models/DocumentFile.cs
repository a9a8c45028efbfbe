using System.IO;

namespace Common.Models
{
    /// <summary>
    /// A file attached to a report, e.g. a photo, kept on the device until it is sent.
    /// </summary>
    public class DocumentFile
    {
        public string FilePath { get; set; }

        public string ThumbnailPath { get; set; }

        public string Caption { get; set; }

        public byte[] FileBytes => File.ReadAllBytes(FilePath);

        public static DocumentFile FromPhotoFile(PhotoFile photo)
        {
            return new DocumentFile
            {
                FilePath = photo.ImageFilePath,
                ThumbnailPath = photo.ThumbnailPath ?? photo.ImageFilePath,
                Caption = photo.Caption
            };
        }
    }
}
