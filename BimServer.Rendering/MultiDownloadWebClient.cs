/*
 * Downloads a URL into a file, either as one stream or, at 20 MiB and over, as a chain of 10 MiB
 * HTTP range requests on the thread pool. Each part that gets a full 206 chunk queues the next
 * range and appends its PartialResult to a shared list. The caller walks that list in order,
 * waiting on each part's event and folding the per-part byte counters into its running total about
 * once a second. Parts are written as numbered files in a "dl" folder beside the target, then
 * moved or joined into place. A failure is stored in a shared field that halts the read loops and
 * is rethrown after the part files are deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;

namespace BimServer.Rendering
{


        /// <summary>
        /// Download big files through several parts pro efficiency.
        /// Stems from this SO thread: http://stackoverflow.com/questions/1080907/download-a-large-file-use-multi-thread-download-would-be-faster/1081894#1081894
        /// </summary>
        public class MultiDownloadWebClient : WebClient
        {

            /// <summary>
            /// State for one part: its output file, bytes read since the last readout, and an event
            /// that is set when the part ends, whether it succeeded or failed.
            /// </summary>
            private class PartialResult
            {
                public string FileName;
                public int BytesDownloaded;
                public ManualResetEvent MRE = new ManualResetEvent(false);
            }

            /// <summary>
            /// Milliseconds, applied both to WebClient requests through GetWebRequest and to each
            /// range request.
            /// </summary>
            int Timeout;

            public MultiDownloadWebClient(int timeout = 10_000)
            {
                Timeout = timeout;
            }

            /// <summary>
            /// WebClient calls such as OpenRead go through here, so single-stream downloads also
            /// honour Timeout.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest w = base.GetWebRequest(uri);
                w.Timeout = Timeout;
                return w;
            }

            /// <summary>
            /// Reads 8 KiB at a time until Read returns 0, adding each count atomically so another
            /// thread can watch the counter.
            /// </summary>
            public void DownloadFileWithCounter(string url, string file, ref long bytesdownloaded)
            {
                using (Stream input = base.OpenRead(url))
                {
                    using (FileStream output = File.Create(file))
                    {
                        const int thesize = 8192;
                        int bytesread = thesize;
                        byte[] buffer = new byte[thesize];

                        while (bytesread > 0)
                        {
                            bytesread = input.Read(buffer, 0, thesize);
                            Interlocked.Add(ref bytesdownloaded, bytesread);
                            output.Write(buffer, 0, bytesread);
                        }
                    }
                }
            }


            /// <summary>
            /// Shared by all part threads and cleared at the start of each chunked download.
            /// </summary>
            Exception MultiDownloadException;

            /// <summary>
            /// Part id covers bytes startoffset through startoffset + 10 MiB - 1, so id 0 asks for
            /// 0..10485759 and id 1 starts at 10485760.
            /// </summary>
            private void PartialDownload(string url, string file, long startoffset, int id, PartialResult myresult, List<PartialResult> results)
            {
                try
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.CreateDefault(new Uri(url));
                    req.Timeout = Timeout;
                    req.Method = "GET";

                    const int chunksize = 10 * 1024 * 1024; // 10 MiB
                    req.AddRange(startoffset, startoffset + chunksize - 1);

                    using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                    {
                        //Check if we've hit the end, or if the server returned exactly, what we asked for
                        var foundbytes = res.ContentLength;
                        // A shorter body or a plain 200 means the end was reached, so no further
                        // part is started.
                        if (res.StatusCode == HttpStatusCode.PartialContent && foundbytes == chunksize && MultiDownloadException == null)
                        {
                            //We need one more! (yeaaa)
                            var pr = new PartialResult();
                            // The new part is listed before this part sets its event, so the
                            // caller always finds it when it moves to the next index.
                            results.Add(pr);
                            ThreadPool.QueueUserWorkItem(new WaitCallback((object state) =>
                            {
                                PartialDownload(url, file, startoffset + chunksize, id + 1, pr, results);
                            }));
                        }

                        using (Stream input = res.GetResponseStream())
                        {
                            myresult.FileName = file + "dl/" + id.ToString("0000");
                            using (FileStream output = File.OpenWrite(myresult.FileName))
                            {
                                const int thesize = 8192;
                                int bytesread = thesize;
                                byte[] buffer = new byte[thesize];

                                while (bytesread > 0 && MultiDownloadException == null)
                                {
                                    bytesread = input.Read(buffer, 0, thesize);
                                    // Counted per part rather than into the caller's total;
                                    // Readout drains these counters.
                                    Interlocked.Add(ref myresult.BytesDownloaded, bytesread);
                                    output.Write(buffer, 0, bytesread);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    MultiDownloadException = e;
                }
                // Set on both success and failure so the caller's wait never hangs on a failed
                // part.
                myresult.MRE.Set();
            }

            /// <summary>
            /// Exchange takes and zeroes each counter in one step, so every byte is added to the
            /// total exactly once.
            /// </summary>
            private void Readout(List<PartialResult> results, ref long bytesdownloaded)
            {
                //poll results for status
                int thissum = 0;
                for (int i = 0; i < results.Count; i++)
                {
                    thissum += Interlocked.Exchange(ref results[i].BytesDownloaded, 0);
                }
                Interlocked.Add(ref bytesdownloaded, thissum);
            }

            public void MultiDownload(string url, string file, long length, ref long bytesdownloaded)
            {
                // Under 20 MiB the whole file comes through a single stream.
                if (length < 20 * 1024 * 1024)
                {
                    //Filen er under 20 MiB, den kan downloades!
                    DownloadFileWithCounter(url, file, ref bytesdownloaded);
                    return;
                }
                //den er for stor, vi downloader den i bidder!

                List<PartialResult> results = new List<PartialResult>();
                var separateroot = new PartialResult();
                results.Add(separateroot);
                MultiDownloadException = null;

                string tempdir = file + "dl";
                if (!Directory.Exists(tempdir))
                    Directory.CreateDirectory(tempdir);

                try
                {
                    // The first part runs on the calling thread; any second part is already queued
                    // when it returns.
                    PartialDownload(url, file, 0, 0, separateroot, results);
                    // Count is read again on each pass because parts keep appending while this
                    // loop runs.
                    for (int i = 0; i < results.Count; i++)
                    {
                        var r = results[i];
                        // Waits one second at a time and updates progress between waits.
                        while (!r.MRE.WaitOne(1000))
                        {
                            Readout(results, ref bytesdownloaded);
                        }
                        // Picks up the bytes read between the last poll and the part finishing.
                        Readout(results, ref bytesdownloaded);
                    }

                    //download done?
                    var downloadedfiles = (results.Select(r => r.FileName).Where(f => f != null)).ToList();
                    // Parts that failed before opening a file have no name and are skipped here.
                    if (MultiDownloadException != null)
                    {
                        //Let's delete crap
                        foreach (string f in downloadedfiles)
                        {
                            File.Delete(f);
                        }
                        throw MultiDownloadException;
                    }
                    // A single part is moved over the target, replacing any existing file.
                    if (downloadedfiles.Count == 1)
                    {
                        if (File.Exists(file))
                            File.Delete(file);
                        File.Move(downloadedfiles[0], file);
                    }
                    else
                    {
                        // List order matches range order, so concatenating the parts rebuilds the
                        // file.
                        using (FileStream outp = File.Create(file))
                        {
                            foreach (string fn in downloadedfiles)
                            {
                                using (FileStream inp = File.OpenRead(fn))
                                {
                                    inp.CopyTo(outp);
                                }
                                File.Delete(fn);
                            }
                        }
                    }
                }
                finally
                {
                    //finally delete the file directory
                    try
                    {
                        // Non-recursive delete fails if part files remain, and the error is
                        // swallowed so it cannot replace the outcome.
                        Directory.Delete(tempdir);
                    }
                    catch (Exception)
                    { //don't care!
                    }
                }
            }

        }
}
