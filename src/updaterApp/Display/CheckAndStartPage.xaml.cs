/*
 * Start page of the launcher. Its buttons forward to the shared CommonTools singleton, and
 * SetupLanguage refills its captions from LangWord texts.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using UpdaterApp.Enums;
using UpdaterApp.Tools;
using UpdaterApp.Tools.UpdaterCheckTools.Structs;

namespace UpdaterApp.Display
{
    /// <summary>
    /// Interaction logic for CheckAndStartPage.xaml
    /// </summary>
    public partial class CheckAndStartPage : ContentControl
    {
        /// <summary>
        /// FileInfo here is the updater's own struct type from Structs, not System.IO's.
        /// </summary>
        public ObservableCollection<FileInfo> HandleFileList { get; set; }

        public CheckAndStartPage()
        {
            InitializeComponent();
            CurrentInfoLabel.Visibility = Visibility.Visible;
            HandleFileList = new ObservableCollection<FileInfo>() ;
            // Binding the page to itself lets the XAML bind directly to HandleFileList.
            this.DataContext = this;
        }
        public void SetupLanguage()
        {
            // The welcome text is followed by the current game folder, giving for example "Current
            // folder with game: " plus the path.
            this.InfoText.Content = CommonTools.Instance.GetLangWordText(LangWord.Welcome) + CommonTools.Instance.GetCurrentFolder();
            this.StartBtn.Content = CommonTools.Instance.GetLangWordText(LangWord.StartBtn);
            this.CheckBtn.Content = CommonTools.Instance.GetLangWordText(LangWord.CheckBtn);
            this.CurrentInfoLabel.Content = CommonTools.Instance.GetLangWordText(LangWord.WelcomeInfoLabel);
        }

        private void startPressed(object sender, RoutedEventArgs e)
        {
            // Starting and checking are handled entirely by CommonTools. The page only raises
            // them.
            CommonTools.Instance.OnUserStartGamePressed();
        }

        private void checkPressed(object sender, RoutedEventArgs e)
        {
            CommonTools.Instance.OnUserCheckGamePressed();
        }
    }
}
