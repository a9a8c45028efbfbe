/*
 * Points at one cached file; GetBytes reads the whole file again on every call and throws if the
 * file is gone.
 */
using System.IO;

namespace Common.Caching
{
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
