/*
 * Tracks a photo being edited: its original and temporary edited paths, the shapes drawn on it,
 * caption, metadata and change flags.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common.Models
{
    public class PhotoFile
    {
        public string OriginalPath { get; set; }

        public string EditedImagePathTemp { get; set; }

        public string ThumbnailImagePathTemp { get; set; }

        /// <summary>
        /// IsEdited decides whether the edited copy or the original is the current image.
        /// </summary>
        public string ImageFilePath => IsEdited ? EditedImagePathTemp : OriginalPath;

        /// <summary>
        /// Without a temporary thumbnail, the current image path serves as the thumbnail.
        /// </summary>
        public string ThumbnailPath => ThumbnailImagePathTemp ?? ImageFilePath;

        public byte[] FileBytes { get; set; }

        public List<BaseShape> PhotoShapes { get; } = new List<BaseShape>();

        public object LoadedBitmap { get; set; }

        public bool IsChanged { get; set; }

        public bool IsEdited { get; set; }

        public string Caption { get; set; }

        public List<KeyValuePair<string, string>> Metadata { get; set; }

        /// <summary>
        /// Removes the most recently added shape, like an undo step, and does nothing when there
        /// are none.
        /// </summary>
        public void DeleteShape()
        {
            if (PhotoShapes.Any())
            {
                PhotoShapes.RemoveAt(PhotoShapes.Count - 1);
            }
        }
    }
}
