/*
 * Runs the download phase. Start sorts the files needing update largest first, and a background
 * task keeps at most Config.LimitDownloadFile of them in flight through Downloader, polling every
 * 10 ms. Callbacks from the downloader events move files between the wait list, the in-flight list
 * and UnpackManagerThread.WaitList. The unpacker is started along with this class and reads
 * IsCompleted to know no more files will come. Once both lists are empty, the task waits for all
 * download tasks and then calls CommonTools.OnDownloadManagerDone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HandyControl.Tools.Extension;
using UpdaterApp.Enums;
using UpdaterApp.Tools.LogTools;

namespace UpdaterApp.Tools.UpdateTools.Threads
{
    public class DownloadManagerThread
    {
        public static readonly DownloadManagerThread Instance = new DownloadManagerThread();
        /// <summary>
        /// Public because UnpackManagerThread reads it as part of its exit condition.
        /// </summary>
        public bool IsCompleted = true;
        private readonly SynchronizedCollection<Tools.UpdaterCheckTools.Structs.FileInfo> _currentDownloadFiles = new SynchronizedCollection<Tools.UpdaterCheckTools.Structs.FileInfo>();
        private readonly SynchronizedCollection<Tools.UpdaterCheckTools.Structs.FileInfo> _waitList = new SynchronizedCollection<Tools.UpdaterCheckTools.Structs.FileInfo>();
        private readonly List<Task> _downloadTasks = new List<Task>();

        /// <summary>
        /// Starting AllDownloadSize at 1 keeps 100 * AllDownloadedSize / AllDownloadSize defined
        /// when the list is empty. AllDownloadedSize also starts at 1, so with 999 bytes queued the
        /// bar starts at 100 * 1 / 1000 = 0.1.
        /// </summary>
        public long AllDownloadSize = 1;
        public long AllDownloadedSize = 1;

        /// <summary>
        /// Sampling point for the speed report: the downloaded total and time in milliseconds at
        /// the last report.
        /// </summary>
        private long _lastDownloadedSize;
        private long _lastDownloadedTimeMillis;

        private CancellationTokenSource CancelTokenSource { get; set; }
        private CancellationToken CancelToken { get; set; }
        private Task CurrentTask { get; set; }
        /// <summary>
        /// The same largest-first order used to fill the wait list.
        /// </summary>
        public List<Tools.UpdaterCheckTools.Structs.FileInfo> AllFilesToDownload { get; private set; }


        /// <summary>
        /// Запускает процесс загрузки файлов
        /// </summary>
        /// <param name="filesList">Список файлов для загрузки</param>
        public void Start(SynchronizedCollection<Tools.UpdaterCheckTools.Structs.FileInfo> filesList)
        {
            if (!IsCompleted)
            {
                Stop();
            }

            IsCompleted = false;

            _currentDownloadFiles.Clear();
            _waitList.Clear();
            _downloadTasks.Clear();

            AllDownloadSize = 1;
            AllDownloadedSize = 1;
            _lastDownloadedSize = 0;
            _lastDownloadedTimeMillis = 0;

            // Largest files are queued first, so the longest transfers start earliest.
            var allToUpdateFiles = filesList.OrderByDescending(o => o.MyFileSize.Size).ToList();
            _waitList.Clear();
            _waitList.AddRange(allToUpdateFiles);
            _waitList.ForEach(file =>
            {
                AllDownloadSize += file.MyFileSize.Size;
            });
            AllFilesToDownload = allToUpdateFiles;
    
            CancelTokenSource = new CancellationTokenSource();
            CancelToken = CancelTokenSource.Token;

            // Because the task is created with the token, it will not run if the token is
            // cancelled before it starts.
            CurrentTask = new Task(WorkThread, CancelToken);
            IsCompleted = false;
            CurrentTask.Start();
            // The unpacker is started along with the downloads, so it is polling its WaitList
            // while OnFileDownloaded fills it.
            UnpackManagerThread.Instance.Start();
        }

        private void WorkThread()
        {
            try
            {
                CommonTools.Instance.ExecuteOnMainThread(() =>
                {
                    CommonTools.Instance.MyCheckAndStartPage.AllProgressBar.IsIndeterminate = false;
                }, false);
                while (!CancelToken.IsCancellationRequested)
                {
                    // Fills free slots up to Config.LimitDownloadFile. A slot frees up when
                    // OnFileDownloaded or OnDownloadFailed removes a file from the in-flight list.
                    while (_currentDownloadFiles.Count < Config.LimitDownloadFile &&
                           _waitList.Count > 0)
                    {
                        // The head of the wait list is the largest remaining file. Files re-queued
                        // after a failure go to the end.
                        var nextFile = _waitList.First();
                        if (!Config.PageListBoxVisualOff)
                        {
                            CommonTools.Instance.ExecuteOnMainThread(() =>
                            {
                                CommonTools.Instance.MyCheckAndStartPage.HandleFileList.Add(nextFile);
                            }, false);
                        }
                        // The file is added to the in-flight list before its download starts, so
                        // the completion callback always finds it to remove.
                        _currentDownloadFiles.Add(nextFile);
                        _waitList.Remove(nextFile);
                        _downloadTasks.Add(Tools.UpdateTools.Downloader.Instance.AddFileToDownload(nextFile));
                    }

                    // The loop ends only when nothing is waiting and nothing is in flight. Files
                    // re-queued by OnDownloadFailed keep it running.
                    if (_waitList.Count == 0 && _currentDownloadFiles.Count == 0)
                    {
                        break;
                    }

                    Thread.Sleep(10);
                }
                Task.WaitAll(_downloadTasks.ToArray());
                // Set before OnDownloadManagerDone, and together with empty lists it lets the
                // unpack loop exit.
                IsCompleted = true;
                CommonTools.Instance.OnDownloadManagerDone();
            }
            catch (Exception exc)
            {
                Logger.OnError(MyErrorType.ErrorWhenWorkDownloadThread, exc);
            }
        }

        /// <summary>
        /// Останавливает процесс загрузки
        /// </summary>
        private void Stop()
        {
            // Cancelling makes the work loop exit on its next check. The wait has no timeout, and
            // any exception from it is swallowed.
            CancelTokenSource.Cancel();
            try
            {
                CurrentTask.Wait();
            }
            catch (Exception)
            {
                // ignored
            }

            IsCompleted = true;
        }

        /// <summary>
        /// Вызывается при полной выгрузки файла
        /// </summary>
        /// <param name="file"></param>
        public void OnFileDownloaded(UpdaterCheckTools.Structs.FileInfo file)
        {
            try
            {
                // Removing the file frees a download slot, and the full file size is added to the
                // shared total.
                _currentDownloadFiles.Remove(file);
                Interlocked.Add(ref AllDownloadedSize, file.MyFileSize.Size);
                if (!Config.PageListBoxVisualOff)
                {
                    CommonTools.Instance.ExecuteOnMainThread(() =>
                    {
                        CommonTools.Instance.MyCheckAndStartPage.HandleFileList.Remove(file);
                    }, true);
                }

                // Handing the file to the unpacker's queue is the only way a downloaded file gets
                // unpacked.
                UnpackManagerThread.Instance.WaitList.Add(file);
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorOnFileDownloaded, e);
            }
        }

        /// <summary>
        /// Вызывается при изменении прогресса закачки файла
        /// </summary>
        public void OnFileDownloadProgressChanged(Tools.UpdaterCheckTools.Structs.FileInfo fileToDownload, long bytesReceived)
        {
            // Percent of this file received. For example, 512 of 2048 bytes gives 25.
            fileToDownload.ProgressDownload = (int) ((double) bytesReceived / fileToDownload.MyFileSize.Size * 100);

            // Progress is written only on the UI thread. The work below runs only when the
            // whole-number percent differs from the last value posted.
            if (fileToDownload.Progress != (int)fileToDownload.ProgressDownload)
            {
                // Recomputes the overall total from CommonTools, replacing the value built up by
                // Interlocked.Add in OnFileDownloaded.
                AllDownloadedSize = CommonTools.Instance.CalcDownloadedSize();

                var currentTimeMillis = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                var elapsedMillis = currentTimeMillis - _lastDownloadedTimeMillis;

                // Speed is reported at most about once every 500 ms. The first call reports right
                // away, because the last sample time starts at 0.
                if (elapsedMillis > 500)
                {
                    var totalBytesReceived = AllDownloadedSize - _lastDownloadedSize;

                    CommonTools.Instance.OnDownloadSpeedChange(totalBytesReceived, elapsedMillis);

                    _lastDownloadedSize = AllDownloadedSize;
                    _lastDownloadedTimeMillis = currentTimeMillis;
                }

                CommonTools.Instance.ExecuteOnMainThread(() =>
                {
                    fileToDownload.Progress = (int)fileToDownload.ProgressDownload;
                    CommonTools.Instance.MyCheckAndStartPage.AllProgressBar.Value = 100.0 * AllDownloadedSize / AllDownloadSize;
                }, false);
            }
        }


        /// <summary>
        /// Вызывается при начале загрузки файла
        /// </summary>
        public void OnFileDownloadStart(UpdaterCheckTools.Structs.FileInfo file)
        {
        }

        /// <summary>
        /// Counts the attempt, puts the file back at the end of the wait list and frees its slot,
        /// so the work loop starts it again.
        /// </summary>
        public void OnDownloadFailed(UpdaterCheckTools.Structs.FileInfo fileToDownload)
        {
            fileToDownload.DownloadTryCount++;
            _waitList.Add(fileToDownload);
            _currentDownloadFiles.Remove(fileToDownload);
        }
    }
}
