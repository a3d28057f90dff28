/*
 * Loads the page's XAML and binds it to a new SummaryPageViewModel, made for this page instance.
 */
using System.Windows.Controls;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for SummaryPageView.xaml
    /// </summary>
    public partial class SummaryPageView : Page
    {
        public SummaryPageView()
        {
            InitializeComponent();
            DataContext = new SummaryPageViewModel();
        }
    }
}
