/*
 * Loads the page's XAML and binds it to a new WelcomePageViewModel, made for this page instance.
 */
using System.Windows.Controls;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for WelcomePageView.xaml
    /// </summary>
    public partial class WelcomePageView : Page
    {
        public WelcomePageView()
        {
            InitializeComponent();
            DataContext = new WelcomePageViewModel();
        }
    }
}
