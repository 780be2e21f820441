/*
 * Language selection window. Each button passes its language to CommonTools, and the window is
 * hidden when the version check has not passed. Closing it without a recorded choice exits the
 * program.
 */
using DMSkin;
using System;
using System.Windows;
using System.Windows.Controls;
using UpdaterApp.Enums;
using UpdaterApp.Tools;

namespace UpdaterApp
{
    /// <summary>
    /// Interaction logic for LangWindow.xaml
    /// </summary>
    public partial class LangWindow : DMSkinWindow
    {
        /// <summary>
        /// Read only when the window closes. It stays false unless other code sets it to true.
        /// </summary>
        public bool LangSelected = false;
        public LangWindow()
        {
            InitializeComponent();

            if (!CommonTools.Instance.VersionCheckPassed)
            {
                // The window is still created but not shown while VersionCheckPassed is false.
                this.Visibility = Visibility.Hidden;
            }
        }

        private void OnRussianClicked(object sender, RoutedEventArgs e)
        {
            CommonTools.Instance.OnLanguageSelected(Langs.Russian);
        }

        private void OnEnglishClicked(object sender, RoutedEventArgs e)
        {
            CommonTools.Instance.OnLanguageSelected(Langs.English);
        }

        private void LangWindow_Closed(object sender, EventArgs e)
        {
            // Exit code 0 ends the process immediately when the window closes with LangSelected
            // still false.
            if (!LangSelected)
                Environment.Exit(0); // Выходим из программы, если лаунчер без выбора языка
        }
    }
}
