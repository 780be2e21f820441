/*
 * Decides at startup whether the updater itself must be replaced, by comparing
 * Config.CurrentApplicationLocalVersion with a version string read from the server. A newer server
 * version starts UpdateCurrentApplication, which exits the process. Otherwise any leftover updater
 * file is deleted and VersionCheckPassed is set. A failed request counts as no update needed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using UpdaterApp.Enums;
using Version = System.Version;
using UpdaterApp.Tools;
using UpdaterApp.Tools.LogTools;

namespace UpdaterApp.Tools.UpdaterCheckTools
{
	static class VersionCheck
	{
		public enum Result { CheckFailed, NeededToUpdate, CheckSuccess }

		public static void StartCheck()
		{
			// StartCheck never produces CheckFailed, because IsNeedUpdate turns failures into
			// false; that case shares the success branch.
			Result result = IsNeedUpdate() ? Result.NeededToUpdate : Result.CheckSuccess;

			switch (result)
			{
				case Result.NeededToUpdate:
					UpdateCurrentApplication.startUpdate();
					return;
				case Result.CheckFailed:
				case Result.CheckSuccess:
					if(File.Exists(Config.UpdaterOfCurrentApplicationFileName))
						File.Delete(Config.UpdaterOfCurrentApplicationFileName);
					CommonTools.Instance.VersionCheckPassed = true;
					return;
			}
        }

        private static bool IsNeedUpdate()
        {
            try
            {
                string url = Config.CurrentApplicationServerVersionFileUrl;
                WebRequest req = WebRequest.Create(new Uri(url));
                WebResponse resp = req.GetResponse();
                Stream inStream = resp.GetResponseStream();
                if (inStream != null)
                {
                    using (StreamReader sr = new StreamReader(inStream))
                    {
                        Version newVersion = new Version(sr.ReadToEnd());
                        return Config.CurrentApplicationLocalVersion < newVersion;
                    }
                }
                else
                {
                    Logger.OnErrorLogic(MyErrorType.ErrorNullResponseStream);
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.OnError(MyErrorType.ErrorWhenVersionCheck, e);
                return false;
            }
        }
    }
}
