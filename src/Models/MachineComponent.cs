/*
 * The constructor copies the machine, component, user name and password out of a model entry, so
 * later edits to this row do not reach that entry. Each setter raises PropertyChanged only when
 * the new value differs from the stored one. IsSelected belongs to the row alone and starts false.
 */
using System.Security;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.UI.Common;

namespace Obrotro.LTSRAssistant.UI.Models
{
    /// <summary>
    /// A row of a components page: a copy of a model entry that notifies the view of changes.
    /// </summary>
    public class MachineComponent : PropertyChangedNotifier
    {
        private string mMachine;
        private MachineType mComponent;
        private string mUserName;
        private SecureString mPassword;
        private bool mIsSelected;

        public MachineComponent(Model.IMachineComponent machineComponent)
        {
            mMachine = machineComponent.Machine;
            mComponent = machineComponent.Component;
            mUserName = machineComponent.UserName;
            mPassword = machineComponent.Password;
        }

        public string Machine
        {
            get { return mMachine; }
            set { if (value != mMachine) { mMachine = value; RaisePropertyChanged(@"Machine"); } }
        }

        public MachineType Component
        {
            get { return mComponent; }
            set { if (value != mComponent) { mComponent = value; RaisePropertyChanged(@"Component"); } }
        }

        public string UserName
        {
            get { return mUserName; }
            set { if (value != mUserName) { mUserName = value; RaisePropertyChanged(@"UserName"); } }
        }

        public SecureString Password
        {
            get { return mPassword; }
            // SecureString is compared by reference, so only a different instance counts as a
            // change.
            set { if (value != mPassword) { mPassword = value; RaisePropertyChanged(@"Password"); } }
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set { if (value != mIsSelected) { mIsSelected = value; RaisePropertyChanged(@"IsSelected"); } }
        }

        /// <summary>
        /// Tells the view that every property may have changed.
        /// </summary>
        public void NotifyUpdate() => RaisePropertyChanged(string.Empty);
    }
}
