/*
 * View model exposing two commands to bound views, plus a constructor that queues an empty UI
 * action.
 */
using DMSkin.Core;
using HandyControl.Controls;
using HandyControl.Data;
using System.Windows;
using static System.Net.Mime.MediaTypeNames;

namespace UpdaterApp.Display
{
    public class AduDesignViewModel : ViewModelBase
    {
        public AduDesignViewModel()
        {
            UIExecute.Run(() =>
            {
            });
        }


        #region Simple Command

        /// <summary>
        /// Each read of the property builds a new DelegateCommand. Executing it shows a message
        /// box.
        /// </summary>
        public System.Windows.Input.ICommand TestCommand
        {
            get
            {
                return new DelegateCommand((obj) =>
                {
                    System.Windows.MessageBox.Show("DMSkin");
                });
            }
        }
        #endregion

        #region Window Demo

        /// <summary>
        /// Each read of the property returns a new command whose action has no body.
        /// </summary>
        public System.Windows.Input.ICommand WinDemoCommand
        {
            get
            {
                return new DelegateCommand((obj) =>
                {
                });
            }
        }
        #endregion
    }
}
