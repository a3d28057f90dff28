/*
 * Shared view model for the component pages. It mirrors the model's machine-component collection
 * into an observable list for binding and drives an entry panel for adding, editing and removing
 * entries. Add and Edit fill the Entry properties and turn the panel on, which disables page
 * navigation, and each setter revalidates and recomputes whether Ok is enabled. EntryOk snapshots
 * the entry, tests the connection on a background thread, then writes the change to the model and
 * the list through the UI dispatcher and closes the panel. A Replace index from the model is
 * applied directly to the list, so both must keep their entries in the same order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Input;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Crypto;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.UI.Models;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    /// <summary>
    /// This class is the view model for the Baseline and Compatible Components pages.
    /// </summary>
    public abstract class ComponentsPageViewModelBase : PageViewModelBase
    {
        /// <summary>
        /// setPasswordBox may be null, in which case no PasswordBox is ever written. Each model
        /// entry is wrapped once here in a MachineComponent.
        /// </summary>
        public ComponentsPageViewModelBase(MachineType[] availableComponents, Models.Model.IMachineComponentCollection machineComponents, Action<string> setPasswordBox = null)
        {
            AvailableComponents = availableComponents;
            mMachineComponents = machineComponents;
            mSetPasswordBox = setPasswordBox;
            MachineNameHeader = Message.MachineNameColumn_Header;
            MachineComponentCollection = new ObservableCollection<MachineComponent>();

            // Populate the MachineComponentCollection from the model.
            foreach (Models.Model.IMachineComponent machineComponent in mMachineComponents)
            {
                MachineComponentCollection.Add(new MachineComponent(machineComponent));
            }

            // The second argument sets the starting enabled state: Remove and Edit stay off until
            // SelectedMachineComponent is set to a non-null entry.
            NavigateCmd = new RelayCommand(Navigate, true);
            AddCmd = new RelayCommand(Add, true);
            RemoveCmd = new RelayCommand(Remove, false);
            EditCmd = new RelayCommand(Edit, false);
            EntryOkCmd = new RelayCommand(EntryOk, true);
            EntryCancelCmd = new RelayCommand(EntryCancel, true);
            // The EntryMachine and EntryComponent setters post to this queue, so neither may be
            // set before it exists.
            DisplayableMessages = new DisplayableMessageQueue();
        }

        #region Properties
        public ICommand NavigateCmd { get; private set; }

        public ObservableCollection<MachineComponent> MachineComponentCollection { get; private set; }

        public MachineType[] AvailableComponents { get; private set; }

        /// <summary>
        /// Determines whether the entry section is on or off.
        /// </summary>
        public bool IsEntryOn
        {
            get { return mIsEntryOn; }
            // While the panel is on, Next and Back are disabled so the page cannot be left
            // mid-entry. Setting an unchanged value does nothing and raises no notification.
            set
            {
                if (mIsEntryOn != value)
                {
                    mIsEntryOn = value;
                    if (mIsEntryOn)
                    {
                        NextEnabled = false;
                        BackEnabled = false;
                    }
                    else
                    {
                        NextEnabled = true;
                        BackEnabled = true;
                    }
                    RaisePropertyChanged(@"IsEntryOn");
                }
            }
        }

        /// <summary>
        /// Determines whether the entry is for a new entry.
        /// </summary>
        public bool IsNewEntry
        {
            get { return mIsNewEntry; }
            // Set only by Add and Edit. It decides between adding and replacing in EntryOk and
            // exempts new entries from the unchanged-entry check that keeps Ok off.
            private set
            {
                if (mIsNewEntry != value)
                {
                    mIsNewEntry = value;
                    RaisePropertyChanged(@"IsNewEntry");
                }
            }
        }

        /// <summary>
        /// Set by Edit and by the baseline credential prompt; Add leaves the previous title as it
        /// is.
        /// </summary>
        public string PopDialogTitle
        {
            get { return mPopDialogTitle; }
            set
            {
                if (mPopDialogTitle != value)
                {
                    mPopDialogTitle = value;
                    RaisePropertyChanged(@"PopDialogTitle");
                }
            }
        }

        /// <summary>
        /// Used to bind to the Entry Machine column header.
        /// </summary>
        public string MachineNameHeader
        {
            get { return mMachineNameHeader; }
            set
            {
                if (mMachineNameHeader != value)
                {
                    mMachineNameHeader = value;
                    RaisePropertyChanged(@"MachineNameHeader");
                }
            }
        }

        /// <summary>
        /// Used that bind to the input box for the machine name.
        /// </summary>
        public string EntryMachine
        {
            get
            {
                return mEntryMachine;
            }
            set
            {
                if (value != mEntryMachine)
                {
                    DisplayableMessages.RemoveMessage(@"EntryMachineValidation");
                    DisplayableMessages.RemoveMessage(@"EntryMachineExists");
                    DisplayableMessages.RemoveMessage(@"EntryMachineConnection");
                    try
                    {
                        if (!EntryComponent.Equals(MachineType.XenServer) || !HostnameUtilities.TryParseIPAddress(value, out IPAddress ipaddress))
                        {
                            Model.ValidateMachineName(value);
                        }
                        mEntryMachineInvalid = false;
                    }
                    catch (GenericLTSRAssistantException exception)
                    {
                        mEntryMachineInvalid = true;
                        DisplayableMessages.PostMessage(@"EntryMachineValidation", exception.Message, DisplayableMessageQueue.SeverityLevel.Error);
                    }
                    finally
                    {
                        // Runs whether or not validation threw, so the typed text stays in the box
                        // even when invalid; only mEntryMachineInvalid keeps Ok disabled.
                        mEntryMachine = value;
                        RaisePropertyChanged(@"EntryMachine");
                    }

                    UpdateEntryOkCmdStatus();
                }
            }
        }

        /// <summary>
        /// Used to bind to the input box for the entry's user name.
        /// </summary>
        public string EntryUserName
        {
            get { return mEntryUserName; }
            set
            {
                if (value != mEntryUserName)
                {
                    mEntryUserName = value;
                    RaisePropertyChanged(@"EntryUserName");
                    UpdateEntryOkCmdStatus();
                }
            }
        }

        /// <summary>
        /// Used to bind to the input box for the entry's password. When editing an entry, this will be set to 
        /// the SecureString stored with the entry.
        /// </summary>
        private SecureString mEntryPassword;
        public SecureString EntryPassword
        {
            get { return mEntryPassword; }
            set
            {
                // Raises no PropertyChanged, since the PasswordBox cannot bind here: the view
                // pushes SecurePassword in, and Edit pushes plaintext out through the setter
                // delegate. The comparison is by reference, so a different SecureString with the
                // same text still counts as a change.
                if (value != mEntryPassword)
                {
                    mEntryPassword = value;
                    UpdateEntryOkCmdStatus();
                }
            }
        }

        /// <summary>
        /// Visibility of the XenServer user name and password.
        /// </summary>
        public string XenServerVisibility { 
            // Holds a Visibility name as text, "Visible" or "Collapsed", for the credential
            // fields' binding.
            get { return mXenServerVisibility; }
            set
            {
                if (value != mXenServerVisibility)
                {
                    mXenServerVisibility = value;
                    RaisePropertyChanged(@"XenServerVisibility");
                }
            }
        }

        /// <summary>
        /// Used to bind to the list boxes for the components.
        /// </summary>
        public MachineType? EntryComponent
        {
            get { return mEntryComponent; }
            set
            {
                // The header and credential visibility follow the new choice. Only XenServer
                // accepts a bare IP address, so switching to or from it clears the machine name
                // rather than keeping text checked under the other rule.
                if (value != mEntryComponent)
                {
                    MachineNameHeader = value == MachineType.XenServer ? Message.XenServerHostColumn_Header : Message.MachineNameColumn_Header;
                    XenServerVisibility = value == MachineType.XenServer ? @"Visible" : @"Collapsed";
                    if (value == MachineType.XenServer || mEntryComponent == MachineType.XenServer)
                    {
                        EntryMachine = null;
                    }
                    // A duplicate-entry error from an earlier Ok no longer applies once the
                    // component changes.
                    DisplayableMessages.RemoveMessage(@"EntryMachineExists");
                    mEntryComponent = value;
                    RaisePropertyChanged(@"EntryComponent");
                    UpdateEntryOkCmdStatus();
                }
            }
        }

        public MachineComponent SelectedMachineComponent
        {
            get { return mSelectedMachineComponent; }
            set
            {
                if (value != mSelectedMachineComponent)
                {
                    // Edit and Remove need a selection. Remove itself acts on each entry's
                    // IsSelected flag, not on this property.
                    mSelectedMachineComponent = value;
                    ((RelayCommand)EditCmd).IsEnabled = (mSelectedMachineComponent != null);
                    ((RelayCommand)RemoveCmd).IsEnabled = (mSelectedMachineComponent != null);
                    RaisePropertyChanged(@"SelectedMachineComponent");
                }
            }
        }

        public ICommand AddCmd { get; private set; }

        public ICommand RemoveCmd { get; private set; }

        public ICommand EditCmd { get; private set; }

        public ICommand EntryOkCmd { get; private set; }

        public ICommand EntryCancelCmd { get; private set; }

        // Both MachineConn and EntryOk commands can post messages, so they are separated to different queues.
        public DisplayableMessageQueue DisplayableMessages { get; private set; }
        #endregion

        /// <summary>
        /// The command parameter is taken as the URL; a parameter that is not a string becomes
        /// null.
        /// </summary>
        private void Navigate(object sender) => CommonUtils.LaunchUrl(sender as string);

        /// <summary>
        /// Resets every entry field and clears the password box before turning the panel on. With
        /// EntryComponent null, Ok stays disabled until a component is chosen.
        /// </summary>
        private void Add()
        {
            string pass = "";
            IsNewEntry = true;
            EntryMachine = null;
            EntryComponent = null;
            EntryUserName = null;
            EntryPassword = null;
            XenServerVisibility = @"Collapsed";
            if (mSetPasswordBox != null)
            {
                mSetPasswordBox(pass);
            }
            UpdateEntryOkCmdStatus();
            IsEntryOn = true;
        }

        private void Remove()
        {
            // Walks backwards so that RemoveAt does not shift entries not yet visited. For
            // example, with selected items at 1 and 3, item 3 goes first and item 1 keeps its
            // index. Each entry is removed from the model first, identified by machine, component,
            // user name and password.
            for (int index = MachineComponentCollection.Count - 1; index >= 0; index--)
            {
                MachineComponent machineComponent = MachineComponentCollection[index];
                if (machineComponent.IsSelected)
                {
                    mMachineComponents.Remove(machineComponent.Machine, machineComponent.Component, machineComponent.UserName, machineComponent.Password);
                    MachineComponentCollection.RemoveAt(index);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031: Do not catch general exception types")]
        public void Edit()
        {
            // Needs a non-null SelectedMachineComponent. Callers reach it through EditCmd, which
            // is enabled only with a selection, or set the selection first, as the baseline page
            // does.
            string pass = "";

            // Unnecessary copies of security sensitive data should be removed
            if (SelectedMachineComponent.Password != null)
            {
                GCHandle handle = new GCHandle();

                try
                {
                    pass = new string('\0', SelectedMachineComponent.Password.Length);
                    // The stored password is unpacked to plaintext only to fill the PasswordBox.
                    // Pinning the string afterwards stops it from moving, so the finally block can
                    // zero it in place.
                    SelectedMachineComponent.Password.Unpack(out pass);
                    if (mSetPasswordBox != null)
                    {
                        // Copying plaintext of password back not much better than no encryption.
                        mSetPasswordBox(pass);
                    }
                    handle = GCHandle.Alloc(pass, GCHandleType.Pinned);
                }
                finally
                {
                    // The byte count is the character length times two; for example, an
                    // 8-character password zeroes 16 bytes.
                    int lengthInBytes = SelectedMachineComponent.Password.Length * sizeof(char);
                    CryptoUtils.FreeGCHandleAndZeroMemory(handle, lengthInBytes);
                    pass = string.Empty;
                }
            }
            else if (mSetPasswordBox != null)
            {
                // Ensure if there were anything in the PasswordBox to clear it.
                mSetPasswordBox(pass);
            }

            IsNewEntry = false;
            PopDialogTitle = Message.EditBaselineComponentEntry_Title;
            // EntryComponent is set before EntryMachine because it clears the machine name when
            // switching to or from XenServer and decides whether an IP address passes validation.
            EntryComponent = SelectedMachineComponent.Component;
            EntryMachine = SelectedMachineComponent.Machine;
            EntryUserName = SelectedMachineComponent.UserName;
            // Reuses the entry's own SecureString, so the reference comparison in
            // UpdateEntryOkCmdStatus counts an untouched password as unchanged.
            EntryPassword = SelectedMachineComponent.Password;
            IsEntryOn = true;
            UpdateEntryOkCmdStatus();
        }

        [SuppressMessage("Microsoft.Design", "CA1031: Do not catch general exception types")]
        private void EntryOk()
        {
            // Shown until the test finishes. Success removes it, and a failure replaces it with
            // the error under the same key.
            DisplayableMessages.PostMessage(@"EntryMachineConnection", "Testing connection ...", DisplayableMessageQueue.SeverityLevel.Progress);
            // The entry is read once here, and Ok and Cancel stay off until the test ends, so the
            // entry tested is the one saved, once.
            mIsEntryTesting = true;
            ((RelayCommand)EntryCancelCmd).IsEnabled = false;
            UpdateEntryOkCmdStatus();
            string machine = EntryMachine;
            // EntryComponent has a value here, because Ok is enabled only when HasValue is true.
            MachineType component = EntryComponent.Value;
            string userName = EntryUserName;
            SecureString password = EntryPassword;
            bool isNewEntry = IsNewEntry;
            // The selection is captured as well, since Replace must find the entry as it was
            // before editing.
            MachineComponent selected = SelectedMachineComponent;
                // Delegate BeginInvoke runs the test on a thread-pool thread so the UI stays
                // responsive; every change to bound state goes back through Dispatcher.Invoke.
                new System.Action(() =>
                {
                    try
                    {
                        // Ping machine
                        if (component.Equals(MachineType.XenServer))
                        {
                            // XenServer entries are tested with the entered user name and
                            // password; every other component is only pinged.
                            new XenServerTester(machine, userName, password).DisconnectXenServer();
                        }
                        else
                        {
                            Model.PingMachine(machine);
                        }
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => DisplayableMessages.RemoveMessage(@"EntryMachineConnection")));
                    }
                    catch (GenericLTSRAssistantException exception)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            DisplayableMessages.PostMessage(
                                         @"EntryMachineConnection",
                                         exception.Message,
                                         DisplayableMessageQueue.SeverityLevel.Error)));
                        // Returning skips the save and leaves the panel open with the error; the
                        // completion callback still re-enables Cancel and re-evaluates Ok.
                        return;
                    }
                    catch (Exception exception)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            DisplayableMessages.PostMessage(@"EntryMachineConnection", exception.Message, DisplayableMessageQueue.SeverityLevel.Error)));
                        return;
                    }

                    try
                    {
                        if (isNewEntry)
                        {
                            // The model add runs on the background thread; only the change to the
                            // observable list, which the view is bound to, goes through the
                            // dispatcher.
                            Models.Model.IMachineComponent machineComponent = mMachineComponents.Add(machine, component, userName, password);
                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                MachineComponentCollection.Add(new MachineComponent(machineComponent))));
                        }
                        else
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                // Replace finds the old entry by its four values and returns its
                                // position. A negative result leaves the list as it is, and
                                // otherwise the same position is updated in the observable list.
                                int index = mMachineComponents.Replace(
                                selected.Machine, selected.Component, selected.UserName, selected.Password,
                                machine, component, userName, password);
                                if (index >= 0)
                                {
                                    MachineComponentCollection[index].Machine = machine;
                                    MachineComponentCollection[index].Component = component;
                                    MachineComponentCollection[index].UserName = userName;
                                    MachineComponentCollection[index].Password = password;
                                }
                            }));
                            // A replace that changes no property raises no notification, so force an update of the selected entry.
                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                if (SelectedMachineComponent != null)
                                {
                                    SelectedMachineComponent.NotifyUpdate();
                                }
                            }));
                        }

                        // The panel closes only on success, which re-enables Next and Back. On a
                        // model error it stays open and shows the message.
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => { IsEntryOn = false; }));
                    }
                    catch (GenericLTSRAssistantException exception)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Posted under its own key, separate from the connection message, so
                            // changing the component clears it.
                            DisplayableMessages.PostMessage(@"EntryMachineExists", exception.Message, DisplayableMessageQueue.SeverityLevel.Error);
                        }));
                    }
                }
            ).BeginInvoke(result => System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // Runs after the background work ends, clearing the testing flag so that Ok is
                // re-evaluated and Cancel becomes usable again.
                mIsEntryTesting = false;
                ((RelayCommand)EntryCancelCmd).IsEnabled = true;
                UpdateEntryOkCmdStatus();
            })), null);
        }

        /// <summary>
        /// Clearing EntryMachine and EntryComponent through their setters also removes their
        /// messages and resets the header and credential visibility. User name and password are
        /// left for the next Add or Edit to overwrite.
        /// </summary>
        private void EntryCancel()
        {
            IsEntryOn = false;
            EntryMachine = null;
            EntryComponent = null;
        }

        /// <summary>
        /// Ok is enabled only while no connection test runs, for a valid, non-empty machine with a
        /// chosen component and, when editing, only if something differs from the selected entry.
        /// </summary>
        private void UpdateEntryOkCmdStatus()
        {
            // Example: editing an entry and retyping the same machine name keeps all four values
            // equal to the selection, so Ok stays off. Typing a password instead gives a new
            // SecureString reference and turns it on.
            if (EntryComponent == MachineType.XenServer)
            {
                if (string.IsNullOrEmpty(EntryUserName)
                  || EntryPassword == null
                  || EntryPassword.Length < 1) // username and password must be present for XenServers.
                {
                    ((RelayCommand)EntryOkCmd).IsEnabled = false;
                    return; // if this fails, we don't need to check anymore because it disables the Ok button and prevents entry.
                }
            }

            ((RelayCommand)EntryOkCmd).IsEnabled =
                !mIsEntryTesting
                && !mEntryMachineInvalid
                && !string.IsNullOrEmpty(EntryMachine)
                && EntryComponent.HasValue
                && (
                    IsNewEntry
                    || !(
                        SelectedMachineComponent != null
                        && EntryMachine == SelectedMachineComponent.Machine
                        && EntryComponent.Value == SelectedMachineComponent.Component
                        && EntryUserName == SelectedMachineComponent.UserName
                        && EntryPassword == SelectedMachineComponent.Password));
        }

        /// <summary>
        /// Toggles the password section on the entry panel.
        /// </summary>
        /// <param name="visible"></param>
        private void UpdateEntryUserNamePasswordStatus(string visible) => XenServerVisibility = visible;

        #region Fields
        /// <summary>
        /// Called with plaintext to fill the page's PasswordBox; it is null on pages without one.
        /// </summary>
        private Action<string> mSetPasswordBox;
        /// <summary>
        /// The model's collection. Additions, replacements and removals are written here and
        /// mirrored into MachineComponentCollection.
        /// </summary>
        private Models.Model.IMachineComponentCollection mMachineComponents;
        bool mIsEntryOn;
        bool mIsNewEntry;
        string mEntryMachine;
        string mEntryUserName;
        MachineType? mEntryComponent = null;
        MachineComponent mSelectedMachineComponent;
        /// <summary>
        /// Holds the result of the last machine-name validation; mIsEntryTesting is true from the
        /// start of EntryOk until its completion callback, which keeps Ok off meanwhile.
        /// </summary>
        bool mEntryMachineInvalid = false;
        bool mIsEntryTesting;
        string mXenServerVisibility;
        string mPopDialogTitle;
        string mMachineNameHeader;
        #endregion
    }
}
