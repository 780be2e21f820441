/*
 * Unpacks downloaded files. A lowest-priority thread takes files from the public WaitList, which
 * DownloadManagerThread fills, and starts one lowest-priority thread per file, up to
 * Config.LimitUnpackFile at a time. Each worker decompresses the BZip2 packed copy beside the
 * target path into the target, reports its percent to the UI and deletes the packed copy. The loop
 * ends once DownloadManagerThread.IsCompleted is true and both lists are empty, and then calls
 * CommonTools.OnUnpackManagerDone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using Ionic.BZip2;
using HandyControl.Tools.Extension;
using UpdaterApp.Enums;
using UpdaterApp.Tools.LogTools;
using ProgressBar = System.Windows.Controls.ProgressBar;

namespace UpdaterApp.Tools.UpdateTools.Threads
{
    public class UnpackManagerThread
    {
        public static readonly UnpackManagerThread Instance = new UnpackManagerThread();
        private bool _isCompleted = true;
        /// <summary>
        /// Set by Stop and checked once per round of the work loop.
        /// </summary>
        private bool _cancelRequested;
        private readonly SynchronizedCollection<Tools.UpdaterCheckTools.Structs.FileInfo> _currentUnpackFiles = new SynchronizedCollection<Tools.UpdaterCheckTools.Structs.FileInfo>();
        /// <summary>
        /// Public so that DownloadManagerThread.OnFileDownloaded can add each downloaded file.
        /// </summary>
        public readonly SynchronizedCollection<Tools.UpdaterCheckTools.Structs.FileInfo> WaitList = new SynchronizedCollection<Tools.UpdaterCheckTools.Structs.FileInfo>();
        /// <summary>
        /// Every started unpack thread is kept here, so the work loop can join them.
        /// </summary>
        private readonly SynchronizedCollection<Thread> _unpackThreads = new SynchronizedCollection<Thread>();
        private Thread CurrentThread { get; set; }

        /// <summary>
        /// Запускает распаковщик файлов
        /// </summary>
        public void Start()
        {
            if (!_isCompleted)
            {
                Stop();
            }

            // Start clears WaitList too, which drops any files queued before this call.
            _cancelRequested = false;
            _isCompleted = false;
            _currentUnpackFiles.Clear();
            WaitList.Clear();
            _unpackThreads.Clear();

            CurrentThread = new Thread(WorkThread) { Priority = ThreadPriority.Lowest };
            CurrentThread.Start();
        }

        /// <summary>
        /// Основной поток распаковки
        /// </summary>
        private void WorkThread()
        {
            while (!_cancelRequested)
            {
                //Смотрим сколько файлов можем сейчас распаковать и делаем запросы на распаковку
                while (_currentUnpackFiles.Count < Config.LimitUnpackFile &&
                       WaitList.Count > 0)
                {
                    // A file moves from the wait list to the in-flight list before its thread
                    // starts, so the exit check never sees it in neither list.
                    var fileToUnpack = WaitList.First();
                    WaitList.Remove(fileToUnpack);
                    
                    _currentUnpackFiles.Add(fileToUnpack);
                    var unpackThread = new Thread(UnpackFile) { Priority = ThreadPriority.Lowest };
                    _unpackThreads.Add(unpackThread);
                    unpackThread.Start(fileToUnpack);
                }

                // Ends only when downloads are finished and nothing is waiting or being unpacked.
                if (DownloadManagerThread.Instance.IsCompleted && _currentUnpackFiles.Count == 0 && WaitList.Count == 0)
                {
                    break;
                }

                // Blocks until every unpack thread started so far has ended. Files are therefore
                // taken in batches of at most LimitUnpackFile, and files that arrive in the
                // meantime wait for the next round.
                while (_unpackThreads.Any(thread => thread.IsAlive))
                {
                    foreach (var thread in _unpackThreads.Where(thread => thread.IsAlive))
                    {
                        thread.Join();
                    }
                }
                Thread.Sleep(5);
            }
            // Called before _isCompleted is set, so a Start issued from this callback would still
            // see the old run as active.
            CommonTools.Instance.OnUnpackManagerDone();
            _isCompleted = true;
        }
        

        /// <summary>
        /// Останавливает процесс распаковки файлов
        /// </summary>
        private void Stop()
        {
            // The flag is read only after the current batch has been joined, so Stop waits for
            // in-progress unpacks to finish.
            _cancelRequested = true;
            try
            {
                CurrentThread.Join();
            }
            catch (Exception)
            {
                // ignored
            }

            _isCompleted = true;
        }

        /// <summary>
        /// Распаковывает файл
        /// </summary>
        /// <param name="fileToUnpack">FileInfo</param>
        private void UnpackFile(object fileToUnpack)
        {
            try
            {
                var file = (Tools.UpdaterCheckTools.Structs.FileInfo)fileToUnpack;

                // Any existing target file is removed before the new content is written.
                if (System.IO.File.Exists(file.MyFilePath.Path)) System.IO.File.Delete(file.MyFilePath.Path);

                if (!Config.PageListBoxVisualOff)
                {
                    CommonTools.Instance.ExecuteOnMainThread(() =>
                    {
                        CommonTools.Instance.MyCheckAndStartPage.HandleFileList.Add(file);
                        // Looks up the row's ProgressBar named "PbStatus" and turns it orange and
                        // determinate to show the unpack stage.
                        var progressBar = (ProgressBar)VisualTree.FindDescendantByName(CommonTools.Instance.MyCheckAndStartPage.NeedToUpdateFileList.ItemContainerGenerator.ContainerFromItem(file), "PbStatus");
                        if (progressBar != null)
                        {
                            progressBar.Foreground = new SolidColorBrush(Colors.Orange);
                            progressBar.IsIndeterminate = false;
                        }

                    }, true);
                }

                // The nested using blocks close the output before OnFileUnpacked runs and before
                // the packed copy is deleted.
                using (var input = new FileStream(file.MyFilePath.Path + Config.PackedFileExtension, FileMode.Open, FileAccess.Read))
                {
                    using (var bzip2Stream = new BZip2InputStream(input))
                    {
                        using (var output = new FileStream(file.MyFilePath.Path, FileMode.Create, FileAccess.Write))
                        {
                            byte[] buffer = new byte[81920];
                            long totalBytesRead = 0;
                            int bytesRead;
                            // The expected unpacked size from the file list is used as the
                            // percentage base.
                            long totalBytes = file.MyFileSize.Size;

                            while ((bytesRead = bzip2Stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, bytesRead);
                                totalBytesRead += bytesRead;

                                double progress = ((double)totalBytesRead / totalBytes) * 100;
                                // Held at 99 until the output is closed. For example, after 1024
                                // of 2048 bytes the value is 50, and any overshoot past the size
                                // still shows 99.
                                progress = Math.Min(progress, 99);
                                OnFileUnpackProgressChanged(file, (int)progress);
                            }
                        }
                    }
                }

                OnFileUnpacked(file);
                System.IO.File.Delete(file.MyFilePath.Path + Config.PackedFileExtension);

            }
            catch (Exception e)
            {
                // On failure the slot is freed so the work loop can finish. The packed copy is not
                // deleted.
                _currentUnpackFiles.Remove((Tools.UpdaterCheckTools.Structs.FileInfo)fileToUnpack);
                Logger.OnError(MyErrorType.ErrorWhenUnpack, e);
            }
        }

        private void OnFileUnpackProgressChanged(Tools.UpdaterCheckTools.Structs.FileInfo fileInfo, int progress)
        {
            // Posts to the UI only when the whole-number percent changes.
            if (fileInfo.Progress != progress)
            {
                CommonTools.Instance.ExecuteOnMainThread(() =>
                {
                    fileInfo.Progress = progress;
                }, false);
            }
        }

        private void OnFileUnpacked(Tools.UpdaterCheckTools.Structs.FileInfo file)
        {
            if (!Config.PageListBoxVisualOff) CommonTools.Instance.ExecuteOnMainThread(() =>
            {
                CommonTools.Instance.MyCheckAndStartPage.HandleFileList.Remove(file);
            }, false);
            
            // Freeing the in-flight entry lets the work loop take another file and lets its exit
            // condition become true.
            _currentUnpackFiles.Remove(file);
        }
    }
}
