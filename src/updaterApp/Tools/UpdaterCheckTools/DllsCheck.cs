/*
 * Makes sure every DLL named in Config.AllDllsList is in the working directory and matches the
 * server copy by size. Each name serves both as a relative local path and as a suffix to
 * Config.UpdaterDllUrl. A missing DLL is downloaded; a present one whose size differs from the
 * server's Content-Length is deleted and downloaded again. DllsCheckPassed is set only when the
 * loop finishes without an exception escaping.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Windows;
using UpdaterApp.Display;
using UpdaterApp.Enums;
using UpdaterApp.Tools.LogTools;

namespace UpdaterApp.Tools.UpdaterCheckTools
{
    public static class DllsCheck
    {
        public static void StartCheck()
        {
            try
            {
                foreach (string dll in Config.AllDllsList)
                {
                    if (File.Exists(dll))
                    {
                        if (!IsOnServerMatch(dll))
                        {
                            try
                            {
                                File.Delete(dll);
                                using (var webClient = new WebClient())
                                {
                                    webClient.DownloadFile(Config.UpdaterDllUrl + dll, dll);
                                }
                            }
                            catch (Exception)
                            {
                                // A DLL that could not be deleted stays in use; one that is gone is an error.
                                if (!File.Exists(dll)) throw;
                            }
                        }
                    }
                    else
                    {
                        using (var webClient = new WebClient())
                        {
                            webClient.DownloadFile(Config.UpdaterDllUrl + dll, dll);
                        }
                    }
                }

                CommonTools.Instance.DllsCheckPassed = true;

            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenDownloadDll, e);
            }
        }

        private static bool IsOnServerMatch(string dll)
        {
            try
            {
                var fileLocal = new FileInfo(dll);
                using (var response = WebRequest.Create(Config.UpdaterDllUrl + dll).GetResponse())
                {
                    var localLength = fileLocal.Length;
                    // ContentLength is -1 when the server sends no length, which never equals a
                    // file length, so the DLL is replaced. Example: local 40960 and server 40960
                    // keep the file; 40960 and 41000 replace it.
                    var serverLength = response.ContentLength;

                    return localLength == serverLength;
                }
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenServerMatch, e);
                // No answer is no mismatch: the local DLL is kept.
                return true;
            }
        }
    }
}
