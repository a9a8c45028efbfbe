/*
 * Declares platform file access: root and cache folder paths, existence checks, file and folder
 * listings, reads and writes as bytes or streams, and deletion, with optional recursion when
 * listing files or removing folders.
 */
using System.IO;

namespace Common.DependencyServices
{
    public interface IFileSystem
    {
        string RootFolderPath { get; }

        string CacheFolderPath { get; }

        bool FileExists(string path);

        bool DirectoryExists(string path);

        string[] GetDirectoryFiles(string path, bool recursive = false);

        string[] GetDirectories(string path);

        byte[] ReadAllBytes(string path);

        void WriteAllBytes(string path, byte[] bytes);

        void WriteStream(string path, Stream stream);

        Stream OpenStreamRead(string path);

        void DeleteFile(string path);

        void DeleteDirectory(string path, bool recursive = false);
    }
}
