/*
 * Loads the page's XAML and sets a new LoadConfigurationPageViewModel as its data context, one for
 * each page instance.
 */
using System.Windows.Controls;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for LoadConfigurationPageView.xaml
    /// </summary>
    public partial class LoadConfigurationPageView : Page
    {
        public LoadConfigurationPageView()
        {
            InitializeComponent();
            DataContext = new LoadConfigurationPageViewModel();
        }
    }
}
