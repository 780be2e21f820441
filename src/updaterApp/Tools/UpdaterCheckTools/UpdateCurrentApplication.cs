/*
 * Replaces the running updater: downloads the updater executable named by
 * Config.UpdaterOfCurrentApplicationFileName into the current directory, starts it and exits the
 * process with code 0. A failed download or start goes to Logger.OnError instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using UpdaterApp.Enums;
using UpdaterApp.Tools.LogTools;
using Version = System.Version;

namespace UpdaterApp.Tools.UpdaterCheckTools
{
    static class UpdateCurrentApplication
    {
        public static void startUpdate()
        {
            downloadUpdateFile();
        }

        private static void downloadUpdateFile()
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.DownloadFile(Config.UpdaterCurrentApplicationUrl + Config.UpdaterOfCurrentApplicationFileName, Config.UpdaterOfCurrentApplicationFileName);
                }

                // The relative download target resolves against the current directory, so this
                // path points at the file just written.
                Process.Start(Directory.GetCurrentDirectory() + "\\" + Config.UpdaterOfCurrentApplicationFileName);
                Environment.Exit(0);
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenDownloadUpdCurAppFile, e);
            }
        }
    }
}
