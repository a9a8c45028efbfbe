/*
 * Keeps a least-recently-used list of cached model files, persisted as lru.txt in the cache
 * directory. Touch moves a file to the newest end and shields it from deletion until
 * RemoveFromExclusion is called. SaveCacheFile deletes unshielded files from the oldest end while
 * the caller's predicate still asks to shrink, then rewrites the list. Touch, RemoveFromExclusion
 * and SaveCacheFile all lock on the same list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BimServer.Rendering
{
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
            // Entries whose files no longer exist are dropped on load.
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

        public void SaveCacheFile(Func<int, long, bool> mustShrink)
        {
            lock (Order)
            {
                Directory.CreateDirectory(CacheDir);
                var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(CacheDir)));
                var node = Order.First;
                // The predicate is rechecked on every step with the current entry count and the
                // free drive space in KiB. Shielded entries are skipped but stay counted, so the
                // loop can reach the end with the predicate still true.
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
