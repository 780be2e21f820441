/*
 * Starts the download of one packed file. It makes sure the target folder exists, builds the
 * remote address and local path from the file's relative path plus Config.PackedFileExtension, and
 * wires FileDownloader's progress and completion events to DownloadManagerThread. That keeps the
 * shared byte counters and the unpack queue in step with each transfer. Exceptions during setup
 * are logged, and the caller gets null instead of a task.
 */
using System;
using System.Threading.Tasks;
using UpdaterApp.Enums;
using UpdaterApp.Tools.LogTools;
using UpdaterApp.Tools.UpdateTools.DownloadExample;
using UpdaterApp.Tools.UpdateTools.Threads;
using UpdaterApp.Tools.UpdaterCheckTools.Structs;
using FileInfo = UpdaterApp.Tools.UpdaterCheckTools.Structs.FileInfo;

namespace UpdaterApp.Tools.UpdateTools
{
    public class Downloader
    {
        /// <summary>
        /// Shared instance that DownloadManagerThread calls once for each file it takes from its
        /// wait list.
        /// </summary>
        public static Downloader Instance = new Downloader();
        public Task AddFileToDownload(FileInfo fileToDownload)
        {
            try
            {
                if (!System.IO.Directory.Exists(fileToDownload.MyFilePath.FolderPath)) System.IO.Directory.CreateDirectory(fileToDownload.MyFilePath.FolderPath);

                var urlToDownload = "https://updates.example/files/" + fileToDownload.MyFilePath.Path + Config.PackedFileExtension;
                // The packed copy sits beside the target path. UnpackManagerThread later opens
                // this same path, writes the unpacked file and deletes the packed copy.
                var pathToDownload = fileToDownload.MyFilePath.Path + Config.PackedFileExtension;

                DownloadManagerThread.Instance.OnFileDownloadStart(fileToDownload);

                var fileDownloader = new FileDownloader();
                fileDownloader.DownloadProgressChanged += (totalRead, totalBytes) =>
                {
                    DownloadManagerThread.Instance.OnFileDownloadProgressChanged(fileToDownload, totalRead);
                };
                fileDownloader.DownloadCompleted += () =>
                {
                    DownloadManagerThread.Instance.OnFileDownloaded(fileToDownload);
                };
                return fileDownloader.DownloadFileAsync(urlToDownload, pathToDownload, fileToDownload);
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenDownload1, e);
            }
            // Reached only when setup threw, after logging with ErrorWhenDownload1.
            return null;
        }
    }
}
