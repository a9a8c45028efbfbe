using System;
using System.Collections.Generic;
using System.IO;

namespace BimServer.Rendering
{
    /// <summary>
    /// Least-recently-used bookkeeping of the files in a cache folder, kept in the folder's list file.
    /// A touched file is in use and is not deleted until it is removed from the exclusion.
    /// </summary>
    public class LRUModelFileCache
    {
        private readonly string CacheDir;
        private readonly string ListFile;
        private readonly LinkedList<string> Order = new LinkedList<string>();
        private readonly HashSet<string> Excluded = new HashSet<string>();

        public LRUModelFileCache(string cacheDir)
        {
            CacheDir = cacheDir;
            ListFile = Path.Combine(cacheDir, "lru.txt");
            if (File.Exists(ListFile))
                foreach (var file in File.ReadAllLines(ListFile))
                    if (File.Exists(file))
                        Order.AddLast(file);
        }

        public void Touch(string file)
        {
            lock (Order)
            {
                Order.Remove(file);
                Order.AddLast(file);
                Excluded.Add(file);
            }
        }

        public void RemoveFromExclusion(string file)
        {
            lock (Order)
                Excluded.Remove(file);
        }

        /// <summary>
        /// Deletes the least recently used files not in use while mustShrink(number of files, free kilobytes
        /// on the drive) holds, then saves the order.
        /// </summary>
        public void SaveCacheFile(Func<int, long, bool> mustShrink)
        {
            lock (Order)
            {
                Directory.CreateDirectory(CacheDir);
                var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(CacheDir)));
                var node = Order.First;
                while (node != null && mustShrink(Order.Count, drive.AvailableFreeSpace / 1024))
                {
                    var next = node.Next;
                    if (!Excluded.Contains(node.Value))
                    {
                        File.Delete(node.Value);
                        Order.Remove(node);
                    }
                    node = next;
                }
                File.WriteAllLines(ListFile, Order);
            }
        }
    }
}
