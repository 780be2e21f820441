/*
 * Runs FileDownloader against an HttpListener on a free loopback port that serves a fixed
 * 200000-byte body for one path and 404 for everything else. One test checks that the body lands
 * unchanged in a temporary file, with progress and completion reported. The other checks that a
 * failed download raises no completion and counts one try. It also checks, through reflection on
 * DownloadManagerThread's singleton, that the failed file is moved from the download list to the
 * waiting list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using UpdaterApp.Tools.UpdateTools.DownloadExample;
using UpdaterApp.Tools.UpdateTools.Threads;
using Xunit;
using FileInfo = UpdaterApp.Tools.UpdaterCheckTools.Structs.FileInfo;

namespace UpdaterApp.Tests
{
    /// <summary>
    /// FileDownloader against an HTTP listener on this machine.
    /// </summary>
    public class FileDownloaderTests : IDisposable
    {
        private readonly byte[] _served = new byte[200000];
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl;
        private readonly string _target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FileDownloaderTests()
        {
            // A fixed seed gives the same bytes on every run.
            new Random(1).NextBytes(_served);
            // Port 0 lets the system pick a free port; the socket is stopped at once so that
            // HttpListener can take the same port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            _baseUrl = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/";
            socket.Stop();
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContextAsync fail, which ends Serve.
            _listener.Close();
            File.Delete(_target);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                if (context.Request.Url.AbsolutePath == "/files/system/Core.u.bz2")
                {
                    context.Response.ContentLength64 = _served.Length;
                    await context.Response.OutputStream.WriteAsync(_served, 0, _served.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        [Fact]
        public async Task DownloadWritesServedBytesAndReportsProgress()
        {
            var file = new FileInfo(new[] { "system\\Core.u", "00000000000000000000000000000000", "200000" });
            var downloader = new FileDownloader();
            long lastRead = 0;
            var completed = false;
            downloader.DownloadProgressChanged += (totalRead, totalBytes) => lastRead = totalRead;
            downloader.DownloadCompleted += () => completed = true;

            await downloader.DownloadFileAsync(_baseUrl + "files/" + file.MyFilePath.Path + ".bz2", _target, file);

            // The URL ends in .bz2, yet the file must equal the served bytes, so the downloader is
            // expected to store the body as it comes.
            Assert.Equal(_served, File.ReadAllBytes(_target));
            // The last progress report must cover the whole body: 200000 of 200000.
            Assert.Equal(_served.Length, lastRead);
            Assert.True(completed);
        }

        [Fact]
        public async Task FailedDownloadIsHandedBackForAnotherTry()
        {
            var file = new FileInfo(new[] { "system\\Gone.u", "00000000000000000000000000000000", "10" });
            var downloader = new FileDownloader();
            var completed = false;
            downloader.DownloadCompleted += () => completed = true;
            var downloading = ManagerList("_currentDownloadFiles");
            var waiting = ManagerList("_waitList");
            // The file is put in the download list beforehand so that the test can see the failure
            // take it out.
            downloading.Add(file);

            await downloader.DownloadFileAsync(_baseUrl + "files/system/Gone.u.bz2", _target, file);

            Assert.Equal(1, file.DownloadTryCount);
            Assert.False(completed);
            Assert.DoesNotContain(file, downloading);
            Assert.Contains(file, waiting);
            // The lists belong to a singleton that outlives the test, so the file is taken out to
            // leave nothing behind for other tests.
            waiting.Remove(file);
        }

        /// <summary>
        /// One of DownloadManagerThread's lists: the files in download, or those waiting for a slot.
        /// </summary>
        private static SynchronizedCollection<FileInfo> ManagerList(string name)
        {
            var field = typeof(DownloadManagerThread).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            return (SynchronizedCollection<FileInfo>)field.GetValue(DownloadManagerThread.Instance);
        }
    }
}
