/*
 * Settings page for three concurrency limits held in static Config fields. Each slider starts from
 * Config's current value within the range 1 to 30, and every change is written straight back.
 */
using HandyControl.Data;
using System.Windows;
using System.Windows.Controls;
using UpdaterApp.Enums;
using UpdaterApp.Tools;

namespace UpdaterApp.Display
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : ContentControl
    {
        public SettingsPage()
        {
            InitializeComponent();

            // Download, unpack and check limits all share the same bounds of 1 to 30.
            ST1Value.Value = Config.LimitDownloadFile;
            ST1Value.Minimum = 1;
            ST1Value.Maximum = 30;

            ST2Value.Value = Config.LimitUnpackFile;
            ST2Value.Minimum = 1;
            ST2Value.Maximum = 30;

            ST3Value.Value = Config.CheckThreadCountLimit;
            ST3Value.Minimum = 1;
            ST3Value.Maximum = 30;
        }

        public void SetupLanguage()
        {
            // Only the labels are translated here. The slider values are language-independent.
            this.ST1Info.Content = CommonTools.Instance.GetLangWordText(LangWord.AsyncDownloadFileCount);
            this.ST2Info.Content = CommonTools.Instance.GetLangWordText(LangWord.AsyncUnpackFileCount);
            this.ST3Info.Content = CommonTools.Instance.GetLangWordText(LangWord.AsyncCheckFileCount);
        }

        private void OnSt1ValueChanged(object sender, FunctionEventArgs<double> functionEventArgs)
        {
            // The cast truncates, so a slider value of 7.9 stores 7. Later reads of
            // Config.LimitDownloadFile see the new value immediately.
            Config.LimitDownloadFile = (int)ST1Value.Value;
        }

        private void OnSt2ValueChanged(object sender, FunctionEventArgs<double> functionEventArgs)
        {
            Config.LimitUnpackFile = (int)ST2Value.Value;
        }

        private void OnSt3ValueChanged(object sender, FunctionEventArgs<double> e)
        {
            // The thread limit for checks is updated the same way, truncated to an int.
            Config.CheckThreadCountLimit = (int)ST3Value.Value;
        }
    }
}
