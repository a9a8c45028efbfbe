/*
 * Makes sure a photo URL is in DataCache and reports back through callbacks, passing the URL
 * rather than the local path. A cached photo completes at once on the caller's thread. Otherwise
 * the download runs on the thread pool and the callback fires there.
 */
using System;
using System.Threading.Tasks;

namespace Common.Caching
{
    public class PhotoCache
    {
        public static PhotoCache Instance { get; } = new PhotoCache();

        public void DownloadAndAdd(string photoUrl, Action<Exception, string> failed, Action<string> completed)
        {
            if (DataCache.Instance.Contains(photoUrl))
            {
                completed(photoUrl);
                return;
            }
            Task.Run(async () =>
            {
                var entry = await DataCache.Instance.DownloadAndAddAsync(photoUrl);
                if (entry == null)
                {
                    failed(new Exception(Utilities.L.T("The photo could not be downloaded")), photoUrl);
                }
                else
                {
                    completed(photoUrl);
                }
            });
        }
    }
}
