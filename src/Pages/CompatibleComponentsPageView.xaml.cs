/*
 * Loads the page's XAML and binds it to its own new CompatibleComponentsPageViewModel, made each
 * time the page is created.
 */
using System.Windows.Controls;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for CompatibleComponentsPageView.xaml
    /// </summary>
    public partial class CompatibleComponentsPageView : Page
    {
        public CompatibleComponentsPageView()
        {
            InitializeComponent();
            DataContext = new CompatibleComponentsPageViewModel();
        }
    }
}
