/*
 * Declares platform pickers for ordinary and 360 photos, each reporting through a callback, and
 * metadata reading from a stream as key-value pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Models;

namespace Common.DependencyServices
{
    public interface IPhotoUtil
    {
        void ShowPhotoPicker(Action<List<PhotoFile>> completeHandler);

        void Show360PhotoPicker(Action<List<Photo360>> completeHandler);

        List<KeyValuePair<string, string>> GetMetadata(Stream photoStream);
    }
}
