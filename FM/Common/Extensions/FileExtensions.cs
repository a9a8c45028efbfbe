/*
 * Extension wrappers that pass a file-store file straight to FileStoreUtilities for its type,
 * class or URL.
 */
using Common.Utilities;
using FM.ModuleFileStore.Utilities;
using FM.ModuleFileStore.ViewModels;

namespace Common.Extensions
{
    public static class FileExtensions
    {
        public static FileType GetFileType(this APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetFileType(file);
        }

        public static FileClass GetFileClass(this APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetFileClass(file);
        }

        /// <summary>
        /// Has no this modifier, so it is called as FileExtensions.GetURL(file);
        /// GetGalleryItemFilePath returns the same URL.
        /// </summary>
        public static string GetURL(APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetURL(file);
        }

        public static string GetGalleryItemFilePath(this APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetURL(file);
        }
    }
}
