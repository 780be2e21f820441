/*
 * Downloads one URL to a file on disk, streaming the body in 81920-byte chunks instead of
 * buffering it. After each chunk, DownloadProgressChanged reports the bytes written and the
 * expected total. DownloadCompleted fires only after the file is fully written and closed. A
 * failure before then hands the file back to DownloadManagerThread for another try, until its
 * DownloadTryCount passes 2, when the error is logged instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UpdaterApp.Enums;
using UpdaterApp.Tools.LogTools;
using UpdaterApp.Tools.UpdateTools.Threads;
using FileInfo = UpdaterApp.Tools.UpdaterCheckTools.Structs.FileInfo;

namespace UpdaterApp.Tools.UpdateTools.DownloadExample
{
    public class FileDownloader
    {
        public delegate void DownloadProgressChangedHandler(long totalRead, long totalBytes);

        public delegate void DownloadCompletedHandler();

        public async Task DownloadFileAsync(string url, string filePath, FileInfo fileToDownload)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    using (HttpResponseMessage response =
                        await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();
                        // Without a Content-Length header the total is 0, and progress listeners
                        // receive 0 as totalBytes.
                        var totalBytes = response.Content.Headers.ContentLength.GetValueOrDefault();

                        using (var contentStream = await response.Content.ReadAsStreamAsync())
                        {
                            // FileMode.Create overwrites any earlier partial file; async I/O
                            // matches the awaited writes.
                            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write,
                                FileShare.None, 81920,
                                useAsync: true))
                            {
                                await CopyFromHttpToFile(contentStream, fileStream, totalBytes);
                            }
                        }
                    }
                }

                // Raised outside the using blocks, so the file stream is already flushed and
                // closed when listeners run.
                OnDownloadCompleted();
            }
            catch (Exception e)
            {
                // Try counts 0, 1 and 2 go back to the manager; at 3 or more the error is logged.
                // This method does not change the count.
                if(fileToDownload.DownloadTryCount > 2)
                    Logger.OnError(MyErrorType.ErrorWhenDownload2, e);
                else
                {
                    DownloadManagerThread.Instance.OnDownloadFailed(fileToDownload);
                }
                
            }
        }

        public async Task CopyFromHttpToFile(Stream f1, Stream f2, long totalBytes)
        {
            long totalBytesCopied = 0;
            int bytesRead;
            var buffer = new byte[81920];
            while ((bytesRead = await f1.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await f2.WriteAsync(buffer, 0, bytesRead);
                totalBytesCopied += bytesRead;
                // Reports the running total after every chunk. Example: a 200,000-byte body gives
                // reports of 81920, 163840 and 200000.
                OnDownloadProgressChanged(totalBytesCopied, totalBytes);
            }
        }

        #region Events

        /// <summary>
        /// custom event that tracks the progress of the copy operation
        /// </summary>
        public event DownloadProgressChangedHandler DownloadProgressChanged;

        /// <summary>
        /// helper method to raise the progress changed event
        /// </summary>
        /// <param name="totalRead">total number of bytes copied</param>
        /// <param name="totalBytes">the total number of bytes we are copying</param>
        protected void OnDownloadProgressChanged(long totalRead, long totalBytes)
        {
            DownloadProgressChanged?.Invoke(totalRead, totalBytes);
        }

        /// <summary>
        /// custom event to track when the download has completed
        /// </summary>
        public event DownloadCompletedHandler DownloadCompleted;

        /// <summary>
        /// helper method to raise the download complete event
        /// </summary>
        protected void OnDownloadCompleted()
        {
            DownloadCompleted?.Invoke();
        }

        #endregion
    }
}
