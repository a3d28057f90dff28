/*
 * About dialog that is its own data context: the OK command closes it with a true result, and the
 * navigate command passes its command parameter to CommonUtils.LaunchUrl.
 */
using System.Windows.Input;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.UI.Windows
{
    /// <summary>
    /// Interaction logic for AboutWindowView.xaml
    /// </summary>
    public partial class AboutWindowView
    {
        public ICommand OkCmd { get; private set; }
        public ICommand NavigateCmd { get; private set; }

        public AboutWindowView()
        {
            InitializeComponent();
            // Pressing the left mouse button on any part of the window that a child does not
            // handle starts DragMove, which moves the window.
            MouseLeftButtonDown += (c, e) => DragMove();
            this.OkCmd = new RelayCommand(Ok, true);
            this.NavigateCmd = new RelayCommand(Navigate, true);
            DataContext = this;
        }

        private void Ok()
        {
            this.DialogResult = true;
        }

        private void Navigate(object sender)
        {
            // The parameter is cast with as, so a non-string parameter reaches LaunchUrl as null.
            CommonUtils.LaunchUrl(sender as string);
        }
    }
}
