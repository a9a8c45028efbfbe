using System.Collections.Generic;
using System.Linq;

namespace Common.Models
{
    /// <summary>
    /// A photo taken or picked on the device: the original file, the marks drawn on it, and the edited image and thumbnail
    /// written when the marks are saved.
    /// </summary>
    public class PhotoFile
    {
        /// <summary>The photo as taken or picked.</summary>
        public string OriginalPath { get; set; }

        public string EditedImagePathTemp { get; set; }

        public string ThumbnailImagePathTemp { get; set; }

        /// <summary>The image to use: the edited one once the marks are saved.</summary>
        public string ImageFilePath => IsEdited ? EditedImagePathTemp : OriginalPath;

        public string ThumbnailPath => ThumbnailImagePathTemp ?? ImageFilePath;

        /// <summary>The bytes of the image to use.</summary>
        public byte[] FileBytes { get; set; }

        public List<BaseShape> PhotoShapes { get; } = new List<BaseShape>();

        /// <summary>The decoded original, kept by the platform while the photo is edited.</summary>
        public object LoadedBitmap { get; set; }

        /// <summary>Marks were added or removed since the photo was saved.</summary>
        public bool IsChanged { get; set; }

        /// <summary>The image with the marks has been written.</summary>
        public bool IsEdited { get; set; }

        public string Caption { get; set; }

        /// <summary>The photo's EXIF data (DateTime, DateTimeOriginal, Orientation).</summary>
        public List<KeyValuePair<string, string>> Metadata { get; set; }

        /// <summary>Removes the mark drawn last.</summary>
        public void DeleteShape()
        {
            if (PhotoShapes.Any())
            {
                PhotoShapes.RemoveAt(PhotoShapes.Count - 1);
            }
        }
    }
}
