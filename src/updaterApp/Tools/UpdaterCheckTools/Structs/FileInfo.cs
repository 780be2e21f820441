/*
 * Describes one entry of the downloaded file list: its path, expected hash and size, plus its
 * download state. Progress notifies bound UI through PropertyChanged, while ProgressDownload and
 * DownloadTryCount are plain values read by the download code.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace UpdaterApp.Tools.UpdaterCheckTools.Structs
{
    public class FileInfo : INotifyPropertyChanged
    {
        private int _progress;
        public FileHash MyFileHash { get; set; }
        public FilePath MyFilePath { get; set; }
        public FileSize MyFileSize { get; set; }
        public bool IsEngFile { get; set; }
        public double ProgressDownload { get; set; }
        public int DownloadTryCount { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private ProgressBar pbStatus { get; }

        public int Progress
        {
            get => _progress;
            set
            {
                // An equal value returns early, so bindings are not refreshed when nothing
                // changed.
                if (_progress == value) return;
                _progress = value;
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public FileInfo(string[] infosFromFile)
        {
            // Expects a line that is already split: index 0 is the path, 1 the hash and 2 the
            // size. Fewer than three parts throws IndexOutOfRangeException, and a non-numeric size
            // throws from FileSize.
            MyFilePath = new FilePath(infosFromFile[0]);
            MyFileHash = new FileHash(infosFromFile[1]);
            MyFileSize = new FileSize(infosFromFile[2]);
            ProgressDownload = 0;
            DownloadTryCount = 0;
        }
    }
}
