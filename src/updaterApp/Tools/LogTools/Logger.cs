/*
 * Reports an error by posting its type, message and stack as form fields to Config.ApiErrorLog.
 * When the post cannot be sent, the same text is appended to Config.ErrorFilePath. Each report
 * then shows a message box on the UI thread and exits the process with code 0, so any call to
 * OnError or OnErrorLogic ends the application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using UpdaterApp.Enums;

namespace UpdaterApp.Tools.LogTools
{
    static class Logger
    {

        public static void OnError(MyErrorType errorType, Exception exception)
        {
            string desc = exception.Message;
            string otherInfo = $"Stack: {exception.StackTrace}";

            SendErrorLog(errorType, desc, otherInfo);
        }

        public static void OnErrorLogic(MyErrorType errorType)
        {
            string desc = "Logic";
            // There is no exception here, so the stack of the current call is captured instead.
            string otherInfo = $"Logic Error. Current Stack: {new StackTrace()?.ToString()}";

            SendErrorLog(errorType, desc, otherInfo);
        }

        private static void SendErrorLog(MyErrorType errorType, string desc, string otherInfo)
        {
            var valuesArray = new List<KeyValuePair<string, string>>();

            valuesArray.Add(new KeyValuePair<string, string>("ErrorType", errorType.ToString()));
            valuesArray.Add(new KeyValuePair<string, string>("ErrorDesc", desc));
            valuesArray.Add(new KeyValuePair<string, string>("OtherInfo", otherInfo));

            HttpClient client = new HttpClient();
            var content = new FormUrlEncodedContent(valuesArray.ToArray());

            var response = client.PostAsync(Config.ApiErrorLog, content);
            bool isSendFailed = false;
            try
            {
                // Waiting blocks the caller until the post completes. Only a thrown exception,
                // such as a connection failure, marks the send as failed, because an error status
                // code comes back as a normal response.
                response.Wait();
            }
            catch (Exception)
            {
                isSendFailed = true;
            }

            if (isSendFailed)
            {
                string errorFileName = Config.ErrorFilePath;
                string output =
                    $"{CommonTools.Instance.GetLangWordText(LangWord.OnError)}.\nErrorType: {errorType}.\nDesc: {desc}.\nOtherInfo: {otherInfo}";
                try
                {
                    if (!File.Exists(errorFileName))
                    {
                        // Creates an empty file first; the writer below then appends to it.
                        File.Create(errorFileName).Close();
                    }

                    using (StreamWriter file = new StreamWriter(errorFileName, true))
                    {
                        file.WriteLine(output);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            CommonTools.Instance.ExecuteOnMainThread(() =>
            {
                HandyControl.Controls.MessageBox.Show(
                    $"{CommonTools.Instance.GetLangWordText(LangWord.OnError)}.\nErrorType: {errorType}.\nDesc: {desc}.\nOtherInfo: {otherInfo}");
                // Runs only after the box is dismissed, because Show blocks until then.
                Environment.Exit(0);
            }, true);
        }
    }
}
