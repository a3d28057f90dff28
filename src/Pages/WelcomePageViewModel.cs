/*
 * Backs the welcome page: Back is hidden, and NavigateCmd passes its command parameter to
 * CommonUtils.LaunchUrl as a string, with a non-string parameter becoming null.
 */
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.Utilities;
using System.Windows;
using System.Windows.Input;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    public class WelcomePageViewModel : PageViewModelBase
    {
        public ICommand NavigateCmd { get; private set; }

        #region Constructor

        public WelcomePageViewModel()
        {
            BackVisibility = Visibility.Hidden;

            NavigateCmd = new RelayCommand(Navigate);
        }

        #endregion

        #region Methods

        private void Navigate(object sender)
        {
            CommonUtils.LaunchUrl(sender as string);
        }

        #endregion
    }
}
