using System;
using System.IO;
using Common.DependencyServices;

namespace Common.Utilities
{
    /// <summary>
    /// The folder of files made for reports being edited (photos taken, annotated or picked) until they are sent.
    /// </summary>
    public static class DocumentFileUtilities
    {
        static string TempDirectory => Path.Combine(DependencyServiceFactory.FileSystem.CacheFolderPath, "DocumentFileTemp");

        /// <summary>A new file path in the folder, with the extension given (e.g. ".jpg").</summary>
        public static string GetTemporaryDocumentFilePath(string extension)
        {
            Directory.CreateDirectory(TempDirectory);
            return Path.Combine(TempDirectory, Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>Deletes the files of reports edited before.</summary>
        public static void CleanUpDocumentFileTempDirectory()
        {
            if (Directory.Exists(TempDirectory))
            {
                Directory.Delete(TempDirectory, true);
            }
        }
    }
}
