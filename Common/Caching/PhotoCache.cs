using System;
using System.Threading.Tasks;

namespace Common.Caching
{
    /// <summary>
    /// Photos of reports, downloaded into the <see cref="DataCache"/> so the reports show them offline.
    /// </summary>
    public class PhotoCache
    {
        public static PhotoCache Instance { get; } = new PhotoCache();

        /// <summary>Downloads the photo at the URL unless it is cached; then <paramref name="completed"/> gets the URL.</summary>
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
