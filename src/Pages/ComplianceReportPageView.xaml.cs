using System;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for ComplianceReportPageView.xaml
    /// </summary>
    public partial class ComplianceReportPageView : Page
    {
        private readonly ComplianceReportPageViewModel mViewModel;

        public ComplianceReportPageView()
        {
            InitializeComponent();
            DataContext = mViewModel = new ComplianceReportPageViewModel();
            // The view model names the report from its worker thread; the browser shows it on the UI thread.
            mViewModel.PropertyChanged += (sender, e) =>
            {
                string report = mViewModel.ComplianceReportHtml;
                if (e.PropertyName == "ComplianceReportHtml" && report != null)
                {
                    Dispatcher.BeginInvoke(new Action(() => browser.Navigate(new Uri(report))));
                }
            };
        }

        /// <summary>
        /// The report is shown: its path becomes the view model's HtmlContent, which ends its wait.
        /// </summary>
        private void Browser_LoadCompleted(object sender, NavigationEventArgs e) => mViewModel.HtmlContent = mViewModel.ComplianceReportHtml;
    }
}
