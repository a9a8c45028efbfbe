using System.IO;

namespace Common.Caching
{
    /// <summary>
    /// A downloaded file in the <see cref="DataCache"/>.
    /// </summary>
    public class DataCacheEntry
    {
        public DataCacheEntry(string localPath)
        {
            LocalPath = localPath;
        }

        public string LocalPath { get; }

        public byte[] GetBytes()
        {
            return File.ReadAllBytes(LocalPath);
        }
    }
}
