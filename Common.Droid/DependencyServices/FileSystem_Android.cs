/*
 * Implements the shared file-system service on Android over System.IO, registered so the
 * Xamarin.Forms DependencyService can resolve it. The two root properties point at the app's
 * private files and cache directories. The write methods create any missing parent folders first,
 * so a caller can write to a fresh nested path in one call.
 */
using System.IO;
using Common.DependencyServices;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(Common.Droid.DependencyServices.FileSystem_Android))]
namespace Common.Droid.DependencyServices
{
    public class FileSystem_Android : IFileSystem
    {
        public string RootFolderPath => Application.Context.FilesDir.Path;

        public string CacheFolderPath => Application.Context.CacheDir.Path;

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public string[] GetDirectoryFiles(string path, bool recursive = false)
        {
            // Returns full paths, and with recursive set it also includes files in every
            // subfolder.
            return Directory.GetFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        public string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        public void WriteStream(string path, Stream stream)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // File.Create truncates an existing file, and the copy starts at the stream's current
            // position rather than its beginning.
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }
        }

        public Stream OpenStreamRead(string path)
        {
            // The caller owns the returned stream and must dispose it.
            return File.OpenRead(path);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public void DeleteDirectory(string path, bool recursive = false)
        {
            // Without recursive, a folder that still has contents makes Directory.Delete throw.
            Directory.Delete(path, recursive);
        }
    }
}
