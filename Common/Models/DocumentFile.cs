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

        /// <summary>Shows the lock mark over the file: it can no longer be changed.</summary>
        public bool ShowOverlayImage { get; set; }

        public byte[] FileBytes => File.ReadAllBytes(FilePath);

        /// <summary>The image shown over the file, or null.</summary>
        public string GetOverlayImage()
        {
            return ShowOverlayImage ? "Lock.png" : null;
        }

        public static DocumentFile FromPhotoFile(PhotoFile photo)
        {
            return new DocumentFile
            {
                FilePath = photo.ImageFilePath,
                ThumbnailPath = photo.ThumbnailPath,
                Caption = photo.Caption
            };
        }
    }
}
