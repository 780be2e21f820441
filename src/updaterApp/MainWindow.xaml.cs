/*
 * Checks at window creation whether a newer build is published at a fixed URL and, if the user
 * agrees, writes and starts a batch script that fetches it, then exits. A HEAD request checks that
 * the file exists. The whole file is then downloaded to a temp file so its file-version resource
 * can be compared with the running assembly's version.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;

namespace updaterApp
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Runs synchronously inside the constructor, so the network calls block until the
            // check finishes.
            CheckAndUpdate();
        }

        private void CheckAndUpdate()
        {
            Version localVersion = Assembly.GetExecutingAssembly().GetName().Version;

            string updateUrl = "https://updates.example/updateExe/main/updaterApp.exe";

            if (FileExistsByUrl(updateUrl))
            {
                Version remoteVersion = GetFileVersion(updateUrl);

                if (remoteVersion > localVersion)
                {
                    MessageBoxResult result = MessageBox.Show("Versi baru aplikasi tersedia. Apakah Anda ingin menginstal pembaruan sekarang?", "Pembaruan Tersedia", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        CreateFileBat();
                        // Relative name, resolved against the current working directory where
                        // CreateFileBat wrote it.
                        Process.Start("update.bat");
                        Application.Current.Shutdown();
                    }
                }
            }
        }

        private bool FileExistsByUrl(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // 4xx and 5xx statuses raise WebException and land in the catch instead.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        private Version GetFileVersion(string fileUrl)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    byte[] data = client.DownloadData(fileUrl);
                    string tempFilePath = Path.GetTempFileName();
                    File.WriteAllBytes(tempFilePath, data);

                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(tempFilePath);
                    Version version = new Version(fileVersionInfo.FileVersion);

                    File.Delete(tempFilePath);
                    return version;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return new Version(0, 0, 0, 0);
            }
        }

        private void CreateFileBat()
        {
            string filePath = "update.bat";
            string fileContent = @"
@echo off

set ""url=https://updates.example/updateExe/main/updaterApp.exe""
set ""outputFile=updaterApp.exe""

curl -LJO %url%
start /B updaterApp.exe

exit
";

            // Overwrites any existing update.bat; curl -LJO takes the saved file's name from the
            // server response.
            File.WriteAllText(filePath, fileContent);
        }
    }
}
