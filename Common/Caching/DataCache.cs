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
    /// <summary>
    /// Files downloaded from URLs, kept among the app's caches under a name made from the URL, for use offline.
    /// </summary>
    public class DataCache
    {
        public static DataCache Instance { get; } = new DataCache();

        static readonly HttpClient Client = new HttpClient();

        /// <summary>Where the file of the URL is, or would be, kept.</summary>
        public string GetLocalFilePath(string url)
        {
            var folder = Path.Combine(DependencyServiceFactory.FileSystem.CacheFolderPath, "DataCache");
            Directory.CreateDirectory(folder);
            string name;
            using (var sha = SHA1.Create())
            {
                name = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "");
            }
            return Path.Combine(folder, name + Path.GetExtension(url.Split('?')[0]));
        }

        public bool Contains(string url)
        {
            return File.Exists(GetLocalFilePath(url));
        }

        /// <summary>Downloads the URL into the cache; null when it cannot be had.</summary>
        public async Task<DataCacheEntry> DownloadAndAddAsync(string url)
        {
            try
            {
                var bytes = await Client.GetByteArrayAsync(url.HTTPSify());
                var path = GetLocalFilePath(url);
                File.WriteAllBytes(path, bytes);
                return new DataCacheEntry(path);
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }
    }
}
