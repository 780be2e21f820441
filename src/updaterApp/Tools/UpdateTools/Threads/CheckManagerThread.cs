/*
 * Checks local files against the file list. A background task reads Config.FileListFileName into
 * FileInfo entries, splits them into byte-balanced chunks and checks each chunk on its own task
 * against Config.AllCheckRules. When no rule accepts a file, its local copy is deleted and
 * CommonTools.OnFileUpdateNeeded is called. The byte totals _totalCheckSize and
 * _totalCheckSizeChecked are shared by the check tasks, a polling progress task and the UI thread.
 * One CancellationTokenSource per run ends the progress loop after all checks finish;
 * CommonTools.OnFileListChecked is then called and the run is marked complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UpdaterApp.Enums;
using UpdaterApp.Tools.LogTools;

namespace UpdaterApp.Tools.UpdateTools.Threads
{
    public partial class CheckManagerThread
    {
        public static readonly CheckManagerThread Instance = new CheckManagerThread();
        /// <summary>
        /// False while a run is active. It is set back to true by the completion continuation or by
        /// Stop, and Start reads it to decide whether to stop a previous run first.
        /// </summary>
        private bool _isCompleted = true;
        private long _totalCheckSize;
        /// <summary>
        /// Incremented from several check tasks at once through Interlocked.Add. The progress task
        /// reads it.
        /// </summary>
        private long _totalCheckSizeChecked;
        /// <summary>
        /// A new source is created on every Start. Cancelling it ends ProgressTask's loop, both
        /// when checks finish and when Stop is called.
        /// </summary>
        private CancellationTokenSource CancelTokenSource { get; set; }
        private CancellationToken CancelToken { get; set; }
        private Task CurrentTask { get; set; }

        /// <summary>
        /// Запускает проверку фалов
        /// </summary>
        public void Start()
        {
            // Calling Start again before a run has finished cancels the old run before the shared
            // fields are reset.
            if (!_isCompleted)
            {
                Stop();
            }

            _isCompleted = false;
            _totalCheckSize = 0;

            _totalCheckSizeChecked = 0;
            CancelTokenSource = new CancellationTokenSource();
            CancelToken = CancelTokenSource.Token;

            // Created and started as a separate task so that reading the list and splitting it
            // into chunks stay off the caller's thread.
            CurrentTask = new Task(WorkThread);
            CurrentTask.Start();
        }

        /// <summary>
        /// Останавливает проверку файлов
        /// </summary>
        private void Stop()
        {
            // Any exception from the wait below is swallowed. The run is then marked complete
            // regardless of how the wait ended.
            CancelTokenSource.Cancel();
            try
            {
                CurrentTask.Wait(CancelToken);
            }
            catch (Exception)
            {
                // ignored
            }

            _isCompleted = true;
        }

        /// <summary>
        /// Основной рабочий цикл
        /// </summary>
        private void WorkThread()
        {
            try
            {
                List<Tools.UpdaterCheckTools.Structs.FileInfo> filesToCheck = new List<Tools.UpdaterCheckTools.Structs.FileInfo>();

                using (var reader = File.OpenText(Config.FileListFileName))
                {
                    // Toggled by each "[eng]" marker line, so only files listed between an opening
                    // marker and the next marker get IsEngFile.
                    var isEngFiles = false;
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        if (line != null)
                        {
                            var lineParts = line.Split('|');
                            // Only lines with exactly three '|'-separated parts become entries.
                            // Marker lines toggle the flag, and any other line is ignored.
                            if (lineParts.Length == 3)
                            {
                                var fileInfo = new Tools.UpdaterCheckTools.Structs.FileInfo(lineParts);
                                if (isEngFiles) fileInfo.IsEngFile = true;

                                filesToCheck.Add(fileInfo);
                            }
                            else if (line.StartsWith("[eng]"))
                            {
                                isEngFiles = !isEngFiles;
                            }
                        }
                    }

                    reader.Close();
                    // Called while still inside the using block. Only the parsed list is passed
                    // on, so the closed reader is not used again.
                    CreateAndRunCheckTasksAsync(filesToCheck);
                }
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenCheckFiles, e);
            }
        }

        #region -= Async - task variant works faster =-

        /// <summary>
        /// Runs one task per chunk and sets up a continuation for when all of them finish. The
        /// method itself does not wait for the checks.
        /// </summary>
        private void CreateAndRunCheckTasksAsync(List<Tools.UpdaterCheckTools.Structs.FileInfo> filesToCheck)
        {
            var threadCountLimit = Config.CheckThreadCountLimit;
            var allChecks = new List<Task>();
            // Total bytes of all listed files. It sets the progress denominator and is divided
            // across Config.CheckThreadCountLimit to get the target chunk size.
            var allFilesToCheckByteCount = filesToCheck.Sum(file => file.MyFileSize.Size);

            OnAllFileCheckStarted(allFilesToCheckByteCount);

            /*
             * 
             * Найдем элемент нагрузки (минимальное общее количество информации в обрабатываемых файлах)
             * затем разделим по этим элементам нагрузки каждый поток, тем самым если вдруг есть какой то
             * большой файл на обработку мы не будем ждать когда он обработается, ибо тот поток где
             * он обрабатывается будет мега большой, а остальные освободятся и подхватят капельки работы
             * 
             */

            var chunkSize = (long)Math.Ceiling(allFilesToCheckByteCount / (double)threadCountLimit);
            // Chunks are filled in list order, with no sorting by size.
            var chunks = new List<List<Tools.UpdaterCheckTools.Structs.FileInfo>>();
            var currentChunk = new List<Tools.UpdaterCheckTools.Structs.FileInfo>();
            long currentChunkSize = 0;

            foreach (var file in filesToCheck)
            {
                // A new chunk starts when adding the file would pass chunkSize. For example, with
                // a limit of 2 and files of 30, 40 and 30 bytes, chunkSize is 50 and the chunks
                // are [30], [40] and [30]. The number of chunks is therefore not capped by the
                // limit, and a file larger than chunkSize always gets a chunk of its own. If the
                // very first file is larger than chunkSize, an empty chunk is added first and its
                // task does nothing.
                if (currentChunkSize + file.MyFileSize.Size > chunkSize)
                {
                    chunks.Add(currentChunk);
                    currentChunk = new List<Tools.UpdaterCheckTools.Structs.FileInfo>();
                    currentChunkSize = 0;
                }

                currentChunk.Add(file);
                currentChunkSize += file.MyFileSize.Size;
            }
            // Flushes the last partly filled chunk, which the loop above never adds.
            if (currentChunk.Count > 0)
            {
                chunks.Add(currentChunk);
            }

            // Запускаем задачи для каждого блока
            foreach (var chunk in chunks)
            {
                // Files within one chunk are checked one after another on the same task. If the
                // token is already cancelled, Task.Run does not start the task.
                var task = Task.Run(() =>
                {
                    foreach (var file in chunk)
                    {
                        CheckFile(file);
                    }
                }, CancelToken);
                allChecks.Add(task);
            }

            // Задача для обновления ProgressBar
            var progressTask = Task.Run(ProgressTask);
            //Если все задачи завершены, то делаем выводы
            Task.WhenAll(allChecks).ContinueWith(t =>
            {
                // Ends ProgressTask's loop. The wait on the next line lets its last UI update be
                // posted before the bar is switched back to indeterminate.
                CancelTokenSource.Cancel();
                Task.WaitAll(progressTask);
                OnAllFileChecked();
                // Called only after every chunk task has completed and the counters have been
                // reset.
                CommonTools.Instance.OnFileListChecked();
                // Marks the run finished, so a later Start will not call Stop.
                _isCompleted = true;
            }, CancelToken);
        }
        
        /// <summary>
        /// Polls the shared counters about every 300 ms and posts a label and bar update to the UI
        /// thread. For example, 512 of 2048 bytes checked sets the bar to 25.
        /// </summary>
        private void ProgressTask()
        {
            while (!CancelToken.IsCancellationRequested)
            {
                CommonTools.Instance.ExecuteOnMainThread(() =>
                {
                    CommonTools.Instance.MyCheckAndStartPage.InfoText.Content =
                        $"{_totalCheckSizeChecked} Bytes / {_totalCheckSize} Bytes";
                    CommonTools.Instance.MyCheckAndStartPage.AllProgressBar.Value = 100.0 * _totalCheckSizeChecked / _totalCheckSize;
                }, false);

                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Приступает к проверке одного файла
        /// </summary>
        /// <param name="fileInfo"></param>
        private void CheckFile(Tools.UpdaterCheckTools.Structs.FileInfo fileInfo)
        {
            // The size counter is advanced for every file, whether or not it needs an update.
            CommonTools.Instance.OnFileCheckStart(fileInfo);
            var path = fileInfo.MyFilePath.Path;

            if (CheckNeedToUpdateFile(fileInfo))
            {
                // Deletes any existing local copy of a file that needs an update, so the old
                // content does not stay at the target path.
                if (System.IO.File.Exists(path)) System.IO.File.Delete(path);

                CommonTools.Instance.OnFileUpdateNeeded(fileInfo);
            }

            OnFileChecked(fileInfo);
        }

        /// <summary>
        /// Выполняет проверку, нужно ли обновить файл
        /// </summary>
        /// <param name="fileToCheck">Файл, состояние которого проверяем</param>
        /// <returns></returns>
        private static bool CheckNeedToUpdateFile(Tools.UpdaterCheckTools.Structs.FileInfo fileToCheck)
        {
            try
            {
                // A file counts as current as soon as one rule returns true. It needs an update
                // only when every rule returns false, so an empty rule list marks every file for
                // update.
                foreach (var rule in Config.AllCheckRules)
                {
                    //Если какое либо правило выполнилось, то возвращаем результат - файл обновлять не нужно
                    if (rule.Invoke(fileToCheck))
                    {
                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.OnError(MyErrorType.ErrorWhenCheckRules, exc);
                // A throwing rule is logged and the file is treated as not needing an update.
                return false;
            }

            return true;
        }
        #endregion

        #region -= Информатор о состоянии и выполнении проверок =-
        /// <summary>
        /// Оповещает о проверке очередного файла
        /// </summary>
        /// <param name="fileInfo"></param>
        private void OnFileChecked(Tools.UpdaterCheckTools.Structs.FileInfo fileInfo)
        {
            // Interlocked, because chunk tasks finish files concurrently.
            Interlocked.Add(ref _totalCheckSizeChecked, fileInfo.MyFileSize.Size);
        }

        /// <summary>
        /// Начало работы проверки
        /// </summary>
        /// <param name="totalSize"></param>
        private void OnAllFileCheckStarted(long totalSize)
        {
            // Sets the denominator that ProgressTask divides by, and switches the bar to
            // determinate on the UI thread.
            _totalCheckSize = totalSize;
            _totalCheckSizeChecked = 0;
            CommonTools.Instance.ExecuteOnMainThread(() =>
            {
                CommonTools.Instance.MyCheckAndStartPage.AllProgressBar.IsIndeterminate = false;
            }, true);
        }
        /// <summary>
        /// Окончание проверок всех файлов
        /// </summary>
        private void OnAllFileChecked()
        {
            // Clears both counters so the next run starts from zero, and returns the bar to its
            // indeterminate state.
            _totalCheckSize = 0;
            _totalCheckSizeChecked = 0;
            CommonTools.Instance.ExecuteOnMainThread(() =>
            {
                CommonTools.Instance.MyCheckAndStartPage.AllProgressBar.IsIndeterminate = true;
            }, true);
        }
        #endregion
    }
}
