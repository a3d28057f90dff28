using System.Threading.Tasks;
using System.Windows.Input;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.UI.Upload
{
    /// <summary>
    /// Interaction logic for UploadAuthUI.xaml: asks for the upload account, uploads the package
    /// and shows the result.
    /// </summary>
    public partial class UploadAuthUI
    {
        private readonly string mPackage;

        public ICommand UploadCmd { get; private set; }

        public UploadAuthUI(string package)
        {
            InitializeComponent();
            mPackage = package;
            UploadCmd = new RelayCommand(Upload, true);
            DataContext = this;
        }

        /// <summary>
        /// Uploads off the UI thread, so the certificate question can be answered meanwhile.
        /// </summary>
        private void Upload()
        {
            string userName = userNameBox.Text;
            var password = passwordBox.SecurePassword;
            var uploadCmd = (RelayCommand)UploadCmd;
            uploadCmd.IsEnabled = false;
            resultText.Text = Message.Upload_InProgress;
            Task.Run(() =>
            {
                string result = Message.Upload_Succeeded;
                try
                {
                    ReportUploader.Upload(mPackage, userName, password);
                }
                catch (GenericLTSRAssistantException exception)
                {
                    result = exception.Message;
                }
                Dispatcher.Invoke(() =>
                {
                    resultText.Text = result;
                    uploadCmd.IsEnabled = true;
                });
            });
        }
    }
}
