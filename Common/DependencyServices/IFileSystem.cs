using System.IO;

namespace Common.DependencyServices
{
    public interface IFileSystem
    {
        /// <summary>The folder of the app's own files.</summary>
        string RootFolderPath { get; }

        /// <summary>The folder of files that can be loaded again, which the system may clear.</summary>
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
