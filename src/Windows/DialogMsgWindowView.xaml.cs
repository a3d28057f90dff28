/*
 * General message dialog that binds to itself and shows a title, a message and a message type.
 * Confirm closes it with true. Only a WARNING dialog also gets a cancel command and label, which
 * close it with false. For INFO and ERROR, CancelCommand and CancelLabel stay null.
 */
using System;
using System.Windows.Input;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.Messages;

namespace Obrotro.LTSRAssistant.UI.Windows
{
    /// <summary>
    /// Interaction logic for DialogMsgWindowView.xaml
    /// </summary>
    public partial class DialogMsgWindowView
    {
        /// <summary>
        /// Of these values, only WARNING changes what the constructor builds; the others are passed
        /// through unchanged as MessageType.
        /// </summary>
        public enum MessageTypeEnum
        {
            INFO,
            WARNING,
            ERROR,
        };

        public ICommand CancelCommand { get; private set; }
        private void Cancel()
        {
            this.DialogResult = false;
        }

        public ICommand ConfirmCommand { get; private set; }
        private void Confirm()
        {
            this.DialogResult = true;
        }

        public string CancelLabel { get; private set; }
        public string ConfirmLabel { get; private set; }
        public string Message { get; private set; }
        public MessageTypeEnum MessageType { get; private set; }

        public DialogMsgWindowView(string theTitle, string theMessage, MessageTypeEnum theType = MessageTypeEnum.INFO, string theConfirmLabel = null, string theCancelLabel = null)
        {
            InitializeComponent();
            MouseLeftButtonDown += (c, e) => DragMove();
            this.DataContext = this;
            this.Title = theTitle;
            this.MessageType = theType;
            this.Message = theMessage;
            this.ConfirmCommand = new RelayCommand(Confirm, true);
            // A null or empty label falls back to the shared OK text. For example, "" gives
            // OKBtnTxt, and "Exit" stays "Exit".
            this.ConfirmLabel = String.IsNullOrEmpty(theConfirmLabel) ? Obrotro.LTSRAssistant.Messages.Message.OKBtnTxt : theConfirmLabel;

            // The cancel path exists only for warnings, and its label falls back to the shared
            // Cancel text in the same way.
            if (this.MessageType == MessageTypeEnum.WARNING)
            {
                this.CancelCommand = new RelayCommand(Cancel, true);
                this.CancelLabel = String.IsNullOrEmpty(theCancelLabel) ? Obrotro.LTSRAssistant.Messages.Message.CancelBtnTxt_Cancel : theCancelLabel;
            }
        }
    }
}
