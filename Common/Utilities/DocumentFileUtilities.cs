/*
 * Gives out unique file paths in a temporary folder under the platform cache folder, and on
 * cleanup deletes that folder with everything in it.
 */
using System;
using System.IO;
using Common.DependencyServices;

namespace Common.Utilities
{
    public static class DocumentFileUtilities
    {
        static string TempDirectory => Path.Combine(DependencyServiceFactory.FileSystem.CacheFolderPath, "DocumentFileTemp");

        public static string GetTemporaryDocumentFilePath(string extension)
        {
            Directory.CreateDirectory(TempDirectory);
            // The 32-digit GUID without hyphens keeps names unique. The extension is appended as
            // given, so it must include its dot.
            return Path.Combine(TempDirectory, Guid.NewGuid().ToString("N") + extension);
        }

        public static void CleanUpDocumentFileTempDirectory()
        {
            if (Directory.Exists(TempDirectory))
            {
                Directory.Delete(TempDirectory, true);
            }
        }
    }
}
