using System.Windows;
using System.Windows.Controls;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for BaselineComponentsPageView.xaml
    /// </summary>
    public partial class BaselineComponentsPageView : Page
    {
        /// <summary>
        /// The view model receives a delegate so it can write into the PasswordBox, whose Password
        /// property cannot be data bound.
        /// </summary>
        public BaselineComponentsPageView()
        {
            // InitializeComponent must run first so passwordBox exists before the view model can
            // call SetPasswordBox.
            InitializeComponent();

            // Note: The PasswordBox control hides its password, providing only the property SecurePassword.
            DataContext = new BaselineComponentsPageViewModel(SetPasswordBox);
        }

        /// <summary>
        /// Wrap PasswordChanged handler and set PasswordBox.SecurePassword to view model.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) =>
            ((BaselineComponentsPageViewModel)DataContext).EntryPassword = ((PasswordBox)sender).SecurePassword;

        /// <summary>
        /// Used by the view model when editing a baseline entry to set the PasswordBox.
        /// </summary>
        /// <param name="password">password to be put in PasswordBox; WARNING: exposing string read from SecureString, so security task is to limit the lifetime of the string (clear it out when finished)</param>
        private void SetPasswordBox(string password) => passwordBox.Password = password;
    }
}
