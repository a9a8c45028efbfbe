/*
 * Maps a file name's extension to a FileType, the type to a broader FileClass, and the class to an
 * icon image name. Each step has a fallback: Unknown, Other, or the generic icon.
 */
using System.IO;

namespace Common.Utilities
{
    public static class FileUtilities
    {
        public static FileType GetFileType(string fileName)
        {
            // Matching ignores case, and a null name counts as having no extension. So "Plan.PDF"
            // gives PDF and null gives Unknown.
            switch (Path.GetExtension(fileName ?? "").ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return FileType.Jpeg;
                case ".png":
                    return FileType.Png;
                case ".gif":
                    return FileType.Gif;
                case ".pdf":
                    return FileType.PDF;
                case ".htm":
                case ".html":
                    return FileType.HTML;
                case ".txt":
                // CSV and XML files count as plain text.
                case ".csv":
                case ".xml":
                    return FileType.Text;
                default:
                    return FileType.Unknown;
            }
        }

        public static FileClass GetFileClass(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.Jpeg:
                case FileType.Png:
                case FileType.Gif:
                    return FileClass.Image;
                case FileType.PDF:
                    return FileClass.PDF;
                case FileType.HTML:
                    return FileClass.HTML;
                case FileType.Text:
                    return FileClass.Text;
                default:
                    return FileClass.Other;
            }
        }

        public static FileClass GetFileClass(string fileName)
        {
            return GetFileClass(GetFileType(fileName));
        }

        /// <summary>
        /// Goes through the file class, so all image types share one icon and HTML uses the text
        /// icon.
        /// </summary>
        public static string GetFileIcon(FileType fileType)
        {
            switch (GetFileClass(fileType))
            {
                case FileClass.Image:
                    return "FileImage.png";
                case FileClass.PDF:
                    return "FilePDF.png";
                case FileClass.HTML:
                case FileClass.Text:
                    return "FileText.png";
                default:
                    return "File.png";
            }
        }
    }
}
