/*
 * Main launcher window. It registers itself with CommonTools, hosts one page at a time in
 * MainBorder, and routes menu, language and link clicks to CommonTools or Config. Closing the
 * window ends the whole process.
 */
using DMSkin;
using System;
using System.Windows;
using System.Windows.Controls;
using UpdaterApp.Enums;
using UpdaterApp.Tools;

namespace UpdaterApp.Display
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DMSkinWindow
    {
        public ContentControl CurrentPage { get; set; }

        /// <summary>
        /// Order matters. CommonTools is notified and given this window before InitializeComponent
        /// and CreatePages run. Russian is then applied as the default language, and its radio
        /// button is checked to match.
        /// </summary>
        public MainWindow()
        {
            CommonTools.Instance.OnAppStarted();
            CommonTools.Instance.MyMainWindow = this;
            InitializeComponent();
            CommonTools.Instance.CreatePages();
            CommonTools.Instance.OnLanguageSelected(Langs.Russian);
            RuLangBtn.IsChecked = true;
        }

        /// <summary>
        /// Replaces the single child of MainBorder, so the previously shown page is detached.
        /// </summary>
        public void SetupMainBorder(ContentControl page)
        {
            MainBorder.Child = page;
        }

        private void OnClosingWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Killing the process stops every thread at once, including background downloads or
            // checks. Both Closing and Closed do this.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        private void OnUpdateAndStartRadioBtnClick(object sender, RoutedEventArgs e)
        {
            // Skips the swap when CurrentPage already holds this page. Otherwise the border is
            // given the shared page instance from CommonTools.
            if (CurrentPage == CommonTools.Instance.MyCheckAndStartPage)
                return;

            MainBorder.Child = CommonTools.Instance.MyCheckAndStartPage;
        }

        private void OnSettingsRadioBtnClick(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == CommonTools.Instance.MySettingsPage)
                return;

            MainBorder.Child = CommonTools.Instance.MySettingsPage;
        }

        private void OnEnLanguageSelected(object sender, RoutedEventArgs e)
        {
            CommonTools.Instance.OnLanguageSelected(Langs.English);
        }

        private void OnRuLanguageSelected(object sender, RoutedEventArgs e)
        {
            CommonTools.Instance.OnLanguageSelected(Langs.Russian);
        }

        private void OnRegisterSiteClick(object sender, RoutedEventArgs e)
        {
            // Opens the address stored in Config.RegisterLink in the system's default handler.
            System.Diagnostics.Process.Start(Config.RegisterLink);
        }

        private void OnDiscordClicked(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Config.DiscordLink);
        }

        private void OnVkClicked(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Config.VkLink);
        }

        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        private void OnVisualEnable(object sender, RoutedEventArgs e)
        {
            // The visual on/off switch is passed through unchanged to CommonTools.
            UpdaterApp.Tools.CommonTools.Instance.EnableVisual();
        }

        private void OnVisualDisable(object sender, RoutedEventArgs e)
        {
            UpdaterApp.Tools.CommonTools.Instance.DisableVisual();
        }
    }
}
