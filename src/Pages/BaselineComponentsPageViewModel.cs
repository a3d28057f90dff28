/*
 * View model for the baseline components page. After the base class loads the baseline entries, it
 * walks them on a background thread and opens the edit panel for each XenServer entry that lacks a
 * user name or password. Dispatcher.Invoke is synchronous, so Edit has already turned IsEntryOn on
 * when polling starts. The loop checks every 100 ms and moves to the next entry only after Ok or
 * Cancel closes the panel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Threading;
using System.Windows;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Crypto;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.UI.Models;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    class BaselineComponentsPageViewModel : ComponentsPageViewModelBase
    {
        /// <summary>
        /// Passes the page's password-box setter to the base class so that Edit can fill the
        /// PasswordBox, then starts the credential check.
        /// </summary>
        public BaselineComponentsPageViewModel(Action<string> setPasswordBox) :
        base(Model.BaselineComponentTypes, Model.BaselineComponents, setPasswordBox) => SetXenServerMachines();

        /// <summary>
        /// Finds XenServers in the baseline and prompts a dialog to enter credentials for each that doesn't have any stored.
        /// </summary>
        private void SetXenServerMachines()
        {
            new Action(() =>
            {
                foreach (MachineComponent machineComponent in MachineComponentCollection)
                {
                    // A null or empty user name counts as missing, and so does a null or
                    // zero-length SecureString password.
                    if (machineComponent.Component == MachineType.XenServer && (string.IsNullOrEmpty(machineComponent.UserName) || (machineComponent.Password == null || machineComponent.Password.Length == 0)))
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            SelectedMachineComponent = machineComponent;
                            PopDialogTitle = Message.EditXenServerCredentialTxt;
                            Edit();
                        }));
                        do
                        {
                            Thread.Sleep(100);
                        }
                        while (IsEntryOn);
                    }
                }
            }).BeginInvoke(null, null);
        }
    }
}
