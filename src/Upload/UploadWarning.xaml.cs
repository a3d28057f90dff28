using System.Windows.Input;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.UI.Common;

namespace Obrotro.LTSRAssistant.UI.Upload
{
    /// <summary>
    /// Interaction logic for UploadWarning.xaml: says what will be uploaded; ShowDialog is true on Yes.
    /// </summary>
    public partial class UploadWarning
    {
        public string WarningText { get; private set; }

        public ICommand YesCmd { get; private set; }

        public ICommand NoCmd { get; private set; }

        public UploadWarning(string package)
        {
            InitializeComponent();
            WarningText = string.Format(Message.Upload_WarningText, package);
            YesCmd = new RelayCommand(() => DialogResult = true, true);
            NoCmd = new RelayCommand(() => DialogResult = false, true);
            DataContext = this;
        }
    }
}
