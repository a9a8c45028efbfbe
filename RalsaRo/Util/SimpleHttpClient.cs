using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace RalsaRo.Util {
    public class SimpleHttpClient {
        /// <summary>
        /// One HttpClient is shared by all instances.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        public async Task DownloadStreamAsync(string url, Action<Stream> callback, Action<Exception> error) {
            Stream stream;
            try {
                var response = await Http.GetAsync(url);
                // A non-success status reaches callback as Stream.Null; error is not called.
                stream = response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : Stream.Null;
            } catch (Exception e) {
                error(e);
                return;
            }
            // This call is outside the try, so exceptions from callback reach the caller, not
            // error.
            callback(stream);
        }
    }
}
