/*
 * Loads the page's XAML and binds it to a new DeliveryControllerPageViewModel, so each page
 * instance has its own view model.
 */
using System.Windows.Controls;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for DeliveryControllerPageView.xaml
    /// </summary>
    public partial class DeliveryControllerPageView : Page
    {
        public DeliveryControllerPageView()
        {
            InitializeComponent();
            DataContext = new DeliveryControllerPageViewModel();
        }
    }
}
