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
                    wc.DownloadFile("https://updates.example/updV.exe", "updV.exe");
                }

                Process.Start(Directory.GetCurrentDirectory() + "\\updV.exe");
                Environment.Exit(0);
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenDownloadUpdCurAppFile, e);
            }
        }
    }
}
