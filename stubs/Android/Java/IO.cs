// Stand-in for Java.IO.File of Mono.Android, working on this machine's file system.
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

        public File(File parent, string child) : this(parent.Path, child) { }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
        /// <summary>
        /// The parent here comes from the absolute path, so a bare relative name such as "a.txt"
        /// gets the working directory. Java's getParent reads only the path as given and returns
        /// null for it.
        /// </summary>
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public File ParentFile => Parent == null ? null : new File(Parent);
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => IsFile || IsDirectory;

        public long Length() => IsFile ? new FileInfo(Path).Length : 0;

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Delete()
        {
            if (IsFile)
                System.IO.File.Delete(Path);
            else if (IsDirectory && !Directory.EnumerateFileSystemEntries(Path).Any())
                Directory.Delete(Path);
            else
                return false;
            return true;
        }

        public File[] ListFiles() => IsDirectory ? Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray() : null;

        public override string ToString() => Path;
    }
}
