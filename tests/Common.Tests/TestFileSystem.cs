/*
 * Gives the tests an IFileSystem built on System.IO inside a new temporary folder, with separate
 * files and cache subfolders, and registers it as the Xamarin.Forms DependencyService singleton.
 * The assembly attribute below runs this assembly's tests one at a time, which the tests that
 * share static state, such as the outbox singleton and UserData, depend on.
 */
using System;
using System.IO;
using System.Linq;
using Common.DependencyServices;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Tests
{
    /// <summary>The platform's file system for the tests: a fresh folder with the app's files and its caches.</summary>
    class TestFileSystem : IFileSystem
    {
        public static void Register()
        {
            // A new GUID per call gives each run its own folder, so no database or file from an
            // earlier run is seen.
            var root = Path.Combine(Path.GetTempPath(), "Common.Tests", Guid.NewGuid().ToString("N"));
            DependencyService.RegisterSingleton<IFileSystem>(new TestFileSystem { RootFolderPath = Path.Combine(root, "files"), CacheFolderPath = Path.Combine(root, "cache") });
            Directory.CreateDirectory(Path.Combine(root, "files"));
            Directory.CreateDirectory(Path.Combine(root, "cache"));
        }

        public string RootFolderPath { get; private set; }
        public string CacheFolderPath { get; private set; }
        public bool FileExists(string path) => File.Exists(path);
        public bool DirectoryExists(string path) => Directory.Exists(path);
        /// <summary>
        /// With recursive set, files in every subfolder are listed too; otherwise only the folder's
        /// own files.
        /// </summary>
        public string[] GetDirectoryFiles(string path, bool recursive = false) => Directory.GetFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        public string[] GetDirectories(string path) => Directory.GetDirectories(path);
        public byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);
        public void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);
        /// <summary>
        /// Copies from the stream's current position; File.Create replaces an existing file.
        /// </summary>
        public void WriteStream(string path, Stream stream) { using (var file = File.Create(path)) stream.CopyTo(file); }
        public Stream OpenStreamRead(string path) => File.OpenRead(path);
        public void DeleteFile(string path) => File.Delete(path);
        public void DeleteDirectory(string path, bool recursive = false) => Directory.Delete(path, recursive);
    }
}
