/*
 * Downloads the server's file list to Config.FileListFileName, overwriting any earlier copy; a
 * failed download goes to Logger.OnError, which ends the application.
 */
using System;
using System.Net;
using UpdaterApp.Enums;
using UpdaterApp.Tools.LogTools;

namespace UpdaterApp.Tools.UpdaterCheckTools
{
    public static class FileListCheck
    {
        public static void StartCheck()
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.DownloadFile("https://updates.example/client/files.lst", Config.FileListFileName);
                }
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenDownloadFlsLst, e);
            }
        }
    }
}
