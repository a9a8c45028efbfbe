/*
 * Keeps downloaded files on disk in a DataCache folder under the platform's cache folder, one file
 * per URL. Each file is named by a hash of its URL, so the same URL always maps to the same path.
 * Contains and DownloadAndAddAsync both work through that path.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Common.DependencyServices;
using Common.Utilities;

namespace Common.Caching
{
    public class DataCache
    {
        public static DataCache Instance { get; } = new DataCache();

        static readonly HttpClient Client = new HttpClient();

        public string GetLocalFilePath(string url)
        {
            var folder = Path.Combine(DependencyServiceFactory.FileSystem.CacheFolderPath, "DataCache");
            // Creating a folder that already exists does nothing, so every call can make sure the
            // folder is there.
            Directory.CreateDirectory(folder);
            string name;
            using (var sha = SHA1.Create())
            {
                // The SHA-1 of the UTF-8 URL becomes 40 uppercase hex digits, so any URL gives a
                // file name of fixed length.
                name = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "");
            }
            // The extension is taken from the URL before any query, so ".../manual.txt?v=2" gives
            // "<hash>.txt", and a URL without an extension gives the bare hash.
            return Path.Combine(folder, name + Path.GetExtension(url.Split('?')[0]));
        }

        public bool Contains(string url)
        {
            return File.Exists(GetLocalFilePath(url));
        }

        public async Task<DataCacheEntry> DownloadAndAddAsync(string url)
        {
            try
            {
                var bytes = await Client.GetByteArrayAsync(url.HTTPSify());
                // The file is keyed on the URL as given rather than the one fetched, so Contains
                // with the same URL finds it.
                var path = GetLocalFilePath(url);
                File.WriteAllBytes(path, bytes);
                return new DataCacheEntry(path);
            }
            catch (Exception)
            {
                // Any network or disk failure returns null instead of throwing, so callers must
                // check the result.
                return null;
            }
        }
    }
}
