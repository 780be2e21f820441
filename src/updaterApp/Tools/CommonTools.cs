/*
 * Acts as the shared hub of the updater: one static instance holds the window, the two pages, the
 * chosen language and the pass flags that gate startup. OnAppStarted runs the DLL check, then the
 * version check, then the file-list download, each only if the previous step set its flag. A start
 * or check press resets the download list and starts CheckManagerThread. Files reported through
 * OnFileUpdateNeeded collect in TempFilesToDownload, which OnFileListChecked hands to
 * DownloadManagerThread. Progress and completion callbacks move their UI updates to the dispatcher
 * thread through ExecuteOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;
using HandyControl.Controls;
using UpdaterApp.Display;
using UpdaterApp.Enums;
using UpdaterApp.Tools.LogTools;
using UpdaterApp.Tools.UpdaterCheckTools;
using UpdaterApp.Tools.UpdaterCheckTools.Structs;
using UpdaterApp.Tools.UpdateTools.Threads;
using FileInfo = UpdaterApp.Tools.UpdaterCheckTools.Structs.FileInfo;

namespace UpdaterApp.Tools
{
    public class CommonTools
    {
        /// <summary>
        /// Single shared instance; the check classes and the logger reach the UI and the shared
        /// state through it.
        /// </summary>
        public static readonly CommonTools Instance = new CommonTools();
        public Random MyRand = new Random();
        public CheckAndStartPage MyCheckAndStartPage;
        public MainWindow MyMainWindow { get; set; }
        public SettingsPage MySettingsPage { get; set; }
        private Langs CurrentLang { get; set; }
        /// <summary>
        /// Set only by VersionCheck.StartCheck when no self-update is started; OnAppStarted reads
        /// it to decide whether the file list is fetched.
        /// </summary>
        public bool VersionCheckPassed { get; set; }
        /// <summary>
        /// Set by DllsCheck.StartCheck once every listed DLL is handled; while it is false,
        /// OnAppStarted stops before the version check.
        /// </summary>
        public bool DllsCheckPassed { get; set; }
        public bool IsCustomCheckStarted { get; set; }
        /// <summary>
        /// A new empty collection is created on every PrepareForCheck, so this is null until the
        /// first start or check press; the synchronized collection lets several threads add to it.
        /// </summary>
        public SynchronizedCollection<FileInfo> TempFilesToDownload { get; set; }


        public void OnAppStarted()
        {
            try
            {
                // Order matters: the version check runs only after the DLLs are in place. When a
                // newer version exists, it starts the updater and exits the process, so
                // VersionCheckPassed stays false and the file list is not fetched.
                DllsCheck.StartCheck();
                if (DllsCheckPassed)
                {
                    VersionCheck.StartCheck();
                    if (VersionCheckPassed)
                    {
                        FileListCheck.StartCheck();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenAppStarted, e);
            }
        }

        public void OnLanguageSelected(Langs lang)
        {
            try
            {
                // The language is stored first because every GetLangWordText call below reads it.
                // The window and pages must already exist; otherwise the null reference throws and
                // the error is logged.
                CurrentLang = lang;
                MyMainWindow.RegisterSiteButton.Content = GetLangWordText(LangWord.RegisterSiteRadioBtn);
                MyMainWindow.DiscordRadioBtn.Content = GetLangWordText(LangWord.DiscordSiteRadioBtn);
                MyMainWindow.VkRadioBtn.Content = GetLangWordText(LangWord.VkRadioBtn);
                MyMainWindow.UpdateAndStartRadioBtn.Content = GetLangWordText(LangWord.UpdateAndStartRadioBtn);
                MyMainWindow.SettingsRadioBtn.Content = GetLangWordText(LangWord.SettingsRadioBtn);
                //Pages
                MyCheckAndStartPage.SetupLanguage();
                MySettingsPage.SetupLanguage();
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenLanguageSelected, e);
            }
        }

        public void CreatePages()
        {
            try
            {
                // Each page is built and given its texts before the main window shows the check
                // page, so the first visible page already shows the current language.
                MyCheckAndStartPage = new CheckAndStartPage();
                MyCheckAndStartPage.SetupLanguage();
                MySettingsPage = new SettingsPage();
                MySettingsPage.SetupLanguage();
                MyMainWindow.SetupMainBorder(MyCheckAndStartPage);
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenCreatePages, e);
            }
        }

        public string GetLangWordText(LangWord word)
        {
            // Any language other than Russian falls back to the English text.
            return CurrentLang == Langs.Russian ? word.RuName : word.EnName;
        }

        public bool IsRussian()
        {
            return CurrentLang == Langs.Russian;
        }

        public void OnFileUpdateNeeded(FileInfo file)
        {
            try
            {
                // Throws, and the error is logged, if called before PrepareForCheck has created
                // the collection.
                TempFilesToDownload.Add(file);
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenAddFileDownload, e);
            }
        }

        public void ExecuteOnMainThread(Action method, bool waitEnd)
        {
            try
            {
                // Queued at DataBind priority. Exceptions thrown by the action are caught inside
                // the queued delegate, so they are logged on the UI thread and do not reach the
                // dispatcher.
                DispatcherOperation o = Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                    {
                        try
                        {
                            method();
                        }
                        catch (Exception e)
                        {
                            Logger.OnError(MyErrorType.ErrorWhenExecuteActionOnMainThread, e);
                        }
                    })
                );
                // With waitEnd the caller blocks until the action has run, for steps that depend
                // on the UI change; without it the call returns at once.
                if (waitEnd)
                    o.Wait();
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenExecuteOnMainThread, e);
            }
        }

         public bool CheckHash(FileInfo file)
        {
            try
            {
                // A file that does not exist fails the check.
                if (!File.Exists(file.MyFilePath.Path))
                    return false;
                
                // Only the computed hash is lowercased; the listed hash is compared as stored, so
                // the list must hold lowercase hex for a match.
                var newHash = GetMd5HashFromFile(file.MyFilePath.Path).ToLower();
                return newHash.Equals(file.MyFileHash.Hash);
            
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenCheckHash, e);
                // An exception while reading counts as a match, after the error has been logged.
                return true;
            }
        }

        public static string GetMd5HashFromFile(string filePath)
        {
            // Hashes the file in 8192-byte chunks so a large file is not loaded whole.
            // TransformFinalBlock with zero bytes closes the computation, and md5.Hash is valid
            // only after it. Example: hash bytes 0xAB, 0x01 become AB-01 from BitConverter, then
            // ab01.
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    var buffer = new byte[8192];
                    int bytesRead;
                    while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        md5.TransformBlock(buffer, 0, bytesRead, null, 0);
                    }

                    md5.TransformFinalBlock(buffer, 0, 0);
                    return BitConverter.ToString(md5.Hash).Replace("-", "").ToLower();
                }
            }
        }

        public void OnFileCheckStart(FileInfo file)
        {
        }

        public void OnUserStartGamePressed()
        {
            PrepareForCheck(false);
        }

        public void OnUserCheckGamePressed()
        {
            PrepareForCheck(true);
        }

        private void PrepareForCheck(bool isFullCheck)
        {
            try
            {
                // Waits for the UI update, so both buttons are disabled before the check thread
                // starts and a second press cannot start another run.
                CommonTools.Instance.ExecuteOnMainThread(() =>
                {
                    CommonTools.Instance.MyCheckAndStartPage.StartBtn.IsEnabled = false;
                    CommonTools.Instance.MyCheckAndStartPage.CheckBtn.IsEnabled = false;
                    CommonTools.Instance.MyCheckAndStartPage.CurrentInfoLabel.Content = CommonTools.Instance.GetLangWordText(LangWord.CheckStartedWait);
                    CommonTools.Instance.MyCheckAndStartPage.InfoText.Content = CommonTools.Instance.GetLangWordText(LangWord.CheckStartedWait);
                    CommonTools.Instance.MyCheckAndStartPage.AllProgressBar.IsIndeterminate = true;
                    
                }, true);
                // A fresh list for each run drops the files queued by an earlier check.
                TempFilesToDownload = new SynchronizedCollection<FileInfo>();
                // The start-game path passes false and so sets this flag to true; the check-game
                // path clears it.
                IsCustomCheckStarted = !isFullCheck;
                CheckManagerThread.Instance.Start();
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenPrepareForCheck, e);
            }
        }

        public void OnFileListChecked()
        {
            try
            {
                // Passes the collected list itself, so DownloadManagerThread works on the same
                // collection this class filled.
                DownloadManagerThread.Instance.Start(TempFilesToDownload);
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorOnFileListChecked, e);
            }
        }

        public string GetCurrentFolder()
        {
            return Directory.GetCurrentDirectory();
        }
        
        public long CalcDownloadedSize()
        {
            var downloadedSize = 0d;
            // ProgressDownload is treated as a percentage of each file's size. Example: a
            // 2,000,000-byte file at 50 adds 1,000,000 bytes; the double sum is cut to whole bytes
            // at the end.
            DownloadManagerThread.Instance.AllFilesToDownload.ForEach(file => downloadedSize += file.MyFileSize.Size * file.ProgressDownload / 100);
            return (long)downloadedSize;
        }

        public void OnDownloadManagerDone()
        {
                
        }

        public void OnUnpackManagerDone()
        {
            CommonTools.Instance.ExecuteOnMainThread(() =>
            {
                CommonTools.Instance.MyCheckAndStartPage.AllProgressBar.Value = 100;
                CommonTools.Instance.MyCheckAndStartPage.CurrentInfoLabel.Content = CommonTools.Instance.GetLangWordText(LangWord.CheckCompleted);
                CommonTools.Instance.MyCheckAndStartPage.InfoText.Content =CommonTools.Instance.GetLangWordText(LangWord.GameCheckCompleted);
                // Blocks the UI thread until the user answers; the buttons are enabled again
                // afterwards whichever answer was chosen.
                var result = HandyControl.Controls.MessageBox.Show(CommonTools.Instance.GetLangWordText(LangWord.RequestStartGame), CommonTools.Instance.GetLangWordText(LangWord.GameCheckCompleted), MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    // Starts l2.exe from the system folder under the current directory, or from
                    // system-e when English is selected. A failure here is caught and logged
                    // inside ExecuteOnMainThread.
                    System.Diagnostics.Process.Start(Path.Combine(Directory.GetCurrentDirectory(),"system" + (CommonTools.Instance.CurrentLang == Langs.English ? "-e" : ""),"l2.exe"));
                    CommonTools.Instance.MyMainWindow.WindowState = WindowState.Minimized;
                }
                CommonTools.Instance.MyCheckAndStartPage.StartBtn.IsEnabled = true;
                CommonTools.Instance.MyCheckAndStartPage.CheckBtn.IsEnabled = true;

            }, true);
        }

        public void OnDownloadSpeedChange(long bytesDownloaded, long elapsedMillis)
        {
            // Not waited on, so frequent progress calls from the download thread do not block on
            // the UI.
            CommonTools.Instance.ExecuteOnMainThread(() =>
            {
                // Bytes per millisecond times 1000 gives bytes per second, and the units step by
                // 1000, not 1024. Example: 2,500,000 bytes in 1,000 ms gives 2,500,000 B/s, which
                // is above 1,000,000 and shows as 2.5 megabytes per second.
                var speed = (double) bytesDownloaded / elapsedMillis * 1000;
                if (speed > 1000000)
                {
                    CommonTools.Instance.MyCheckAndStartPage.CurrentInfoLabel.Content ="Speed: [" + Math.Round(speed / 1000000, 2) + "] " + CommonTools.Instance.GetLangWordText(LangWord.MegaBytesSec);
                }
                else if (speed > 1000)
                {
                    CommonTools.Instance.MyCheckAndStartPage.CurrentInfoLabel.Content ="Speed: [" + Math.Round(speed / 1000, 2) + "] " + CommonTools.Instance.GetLangWordText(LangWord.KiloBytesSec);
                }
                else
                {
                    CommonTools.Instance.MyCheckAndStartPage.CurrentInfoLabel.Content = "Speed: [" + Math.Round(speed, 2) + "] " + CommonTools.Instance.GetLangWordText(LangWord.BytesSec);
                }
                
                // Both totals come from DownloadManagerThread and are shown in decimal megabytes,
                // rounded to two places.
                CommonTools.Instance.MyCheckAndStartPage.InfoText.Content = CommonTools.Instance.GetLangWordText(LangWord.CurrentDownloaded) + " :" + $" {Math.Round(DownloadManagerThread.Instance.AllDownloadedSize / 1000000d, 2)}" + $" {CommonTools.Instance.GetLangWordText(LangWord.MegaBytes)} / {Math.Round(DownloadManagerThread.Instance.AllDownloadSize  / 1000000d, 2)}" + " " + CommonTools.Instance.GetLangWordText(LangWord.MegaBytes);

            }, false);
        }

        public void EnableVisual()
        {
            Config.PageListBoxVisualOff = false;
        }

        public void DisableVisual()
        {
            Config.PageListBoxVisualOff = true;
            // Turning visuals off also empties the page's file list.
            CommonTools.Instance.MyCheckAndStartPage.HandleFileList.Clear();
        }
    }
}
