/*
 * Describes a document by file and thumbnail paths, a caption and a lock overlay switch, and can
 * be built from a photo's current image and thumbnail.
 */
using System.IO;

namespace Common.Models
{
    public class DocumentFile
    {
        public string FilePath { get; set; }

        public string ThumbnailPath { get; set; }

        public string Caption { get; set; }

        public bool ShowOverlayImage { get; set; }

        /// <summary>
        /// Each read loads the whole file from disk again.
        /// </summary>
        public byte[] FileBytes => File.ReadAllBytes(FilePath);

        public string GetOverlayImage()
        {
            // Only the overlay switch decides whether Lock.png is shown.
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
