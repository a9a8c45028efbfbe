using Common.Utilities;
using FM.ModuleFileStore.Utilities;
using FM.ModuleFileStore.ViewModels;

namespace Common.Extensions
{
    /// <summary>
    /// What a file store file is and where it is fetched from, for the pages that show it.
    /// </summary>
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

        public static string GetURL(APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetURL(file);
        }

        /// <summary>The image the gallery shows for the file: the file itself.</summary>
        public static string GetGalleryItemFilePath(this APP_FileStoreFile file)
        {
            return FileStoreUtilities.GetURL(file);
        }
    }
}
