using System;
using System.Collections.Generic;
using System.IO;
using Common.Models;

namespace Common.DependencyServices
{
    public interface IPhotoUtil
    {
        /// <summary>Lets the user pick photos from the device's gallery.</summary>
        void ShowPhotoPicker(Action<List<PhotoFile>> completeHandler);

        /// <summary>Lets the user pick 360° photos from the device's gallery.</summary>
        void Show360PhotoPicker(Action<List<Photo360>> completeHandler);

        /// <summary>The photo's EXIF data: DateTime, DateTimeOriginal and Orientation.</summary>
        List<KeyValuePair<string, string>> GetMetadata(Stream photoStream);
    }
}
