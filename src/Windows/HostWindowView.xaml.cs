/*
 * Wizard host. Its view model turns the model's page list into a linked list of steps, tracks the
 * current node and exposes that node's URI as CurrentPageUri. The frame handlers let only new
 * navigations through and hand each loaded page's view model back as CurrentPageViewModel. Next
 * and Back ask that page view model for permission, then move the node and update each step's
 * IsCurrent and IsCompleted flags. At the same time, a background update check can enable the
 * Update command and show the version dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Configuration;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.UI.Models;
using Obrotro.LTSRAssistant.UI.Pages;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.UI.Windows
{
    /// <summary>
    /// Interaction logic for HostWindowView.xaml
    /// </summary>
    public partial class HostWindowView
    {
        public HostWindowView()
        {
            InitializeComponent();
            MouseLeftButtonDown += (c, e) => DragMove();
            // The view model is created here, so its constructor's page setup and background
            // update check start together with the window.
            this.DataContext = new HostWindowViewModel();
        }

        /// <summary>
        /// Only CurrentPageUri moves the wizard: the frame's own Back, Forward and Refresh are cancelled.
        /// </summary>
        private void PageFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e) =>
            e.Cancel = e.NavigationMode != System.Windows.Navigation.NavigationMode.New;

        /// <summary>
        /// The shown page's view model becomes the current one, for Next, Back and Cancel.
        /// </summary>
        private void PageFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e) =>
            ((HostWindowViewModel)DataContext).CurrentPageViewModel = (e.Content as FrameworkElement)?.DataContext as PageViewModelBase;
    }

    /// <summary>
    /// View model of HostWindowView.
    /// </summary>
    public class HostWindowViewModel : PropertyChangedNotifier
    {
        public HostWindowViewModel()
        {
            this.Pages = new LinkedList<PageInfo>();
            // Steps keep the model's enumeration order; each key becomes the title and each value
            // the URI.
            foreach (var page in Model.Instance.Pages)
            {
                this.Pages.AddLast(new PageInfo() { Title = page.Key, Uri = page.Value });
            }

            // At least one page is required: with none, Pages.First is null and reading Value
            // throws.
            mSelectedPageInfo = this.Pages.First;
            mSelectedPageInfo.Value.IsCurrent = true;
            this.CurrentPageUri = mSelectedPageInfo.Value.Uri;

            this.NextCmd = new RelayCommand(Next, true);
            this.BackCmd = new RelayCommand(Back, true);
            this.CancelCmd = new RelayCommand(Cancel, true);
            this.AboutCmd = new RelayCommand(About, true);
            // Update starts disabled; the background check below enables it only when an update is
            // found.
            this.UpdateCmd = new RelayCommand(Update, false);


            // Action.BeginInvoke runs the check on a thread-pool thread, so a slow check does not
            // hold up window startup.
            new Action(() =>
           {
               SelfUpdateChecker updateChecker = new SelfUpdateChecker();
               updateChecker.CheckForUpdate();

               if (updateChecker.IsUpdateAvailable)
               {
                   mUpdateUrl = updateChecker.UpdateUrl;
                   // The command and the dialog are UI objects, so this work is sent back to the
                   // UI thread through the dispatcher.
                   Application.Current.Dispatcher.Invoke(new Action(() =>
                   {
                       (UpdateCmd as RelayCommand).IsEnabled = true;
                       // The dialog is skipped only when the config flag parses as true; the
                       // command is enabled either way.
                       if (!DoNotShowUpdateDialog)
                       {
                           ShowUpgradeDialog(updateChecker.DialogTitle, updateChecker.DialogMessage);
                       }
                   }));
               }
           }).BeginInvoke(null, null);
        }

        private void ShowUpgradeDialog(string dialogTitle, string dialogMessage)
        {
            VersionCheckWindowView versionCheckWindow = new VersionCheckWindowView(dialogTitle, dialogMessage);
            versionCheckWindow.Owner = Application.Current.MainWindow;
            versionCheckWindow.ShowDialog();
        }

        public Uri CurrentPageUri
        {
            get
            {
                return mCurrentPageUri;
            }
            private set
            {
                // Change notification fires only on a real change, so assigning the same URI does
                // not navigate again.
                if (value != mCurrentPageUri)
                {
                    mCurrentPageUri = value;
                    RaisePropertyChanged("CurrentPageUri");
                }
            }
        }
        private Uri mCurrentPageUri;

        public PageViewModelBase CurrentPageViewModel
        {
            get
            {
                return mCurrentPageViewModel;
            }
            set
            {
                if (value != mCurrentPageViewModel)
                {
                    mCurrentPageViewModel = value;
                    RaisePropertyChanged("CurrentPageViewModel");
                }
            }
        }
        private PageViewModelBase mCurrentPageViewModel;

        public ICommand NextCmd { get; private set; }
        public ICommand BackCmd { get; private set; }
        public ICommand CancelCmd { get; private set; }
        public ICommand AboutCmd { get; private set; }
        public ICommand UpdateCmd { get; private set; }

        public LinkedList<PageInfo> Pages { get; private set; }
        private LinkedListNode<PageInfo> mSelectedPageInfo;

        private string mUpdateUrl;

        private void Next()
        {
            // On the last step Next does nothing, which also keeps mSelectedPageInfo.Next from
            // being null further down.
            if (!ReferenceEquals(mSelectedPageInfo, Pages.Last))
            {
                // The page view model decides whether the wizard may leave; false keeps every flag
                // and the URI unchanged.
                bool isValidated = this.CurrentPageViewModel.Next();
                if (isValidated)
                {
                    // The outgoing view model is cleared before the move; PageFrame_Navigated sets
                    // the new one once the next page has loaded.
                    CurrentPageViewModel = null;
                    // Invoking an empty action at Background priority waits until higher-priority
                    // queued work, such as the bindings reacting to the null view model, has run.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                    mSelectedPageInfo.Value.IsCurrent = false;
                    mSelectedPageInfo.Value.IsCompleted = true;
                    // Example: going from step 1 to step 2 marks step 1 completed and not current,
                    // then makes step 2 current.
                    mSelectedPageInfo = mSelectedPageInfo.Next;
                    mSelectedPageInfo.Value.IsCurrent = true;
                    CurrentPageUri = mSelectedPageInfo.Value.Uri;
                }
            }
        }

        private void Back()
        {
            // On the first step Back does nothing, so Previous is never null below.
            if (!ReferenceEquals(mSelectedPageInfo, Pages.First))
            {
                bool isValidated = this.CurrentPageViewModel.Back();
                if (isValidated)
                {
                    CurrentPageViewModel = null;
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                    mSelectedPageInfo.Value.IsCurrent = false;
                    mSelectedPageInfo = mSelectedPageInfo.Previous;
                    mSelectedPageInfo.Value.IsCurrent = true;
                    // The step being returned to loses its completed mark, so it must be passed
                    // again with Next.
                    mSelectedPageInfo.Value.IsCompleted = false;
                    CurrentPageUri = mSelectedPageInfo.Value.Uri;
                }
            }
        }

        private void Cancel()
        {
            // The exit prompt uses WARNING so that it gets both an OK and a Cancel button.
            DialogMsgWindowView dlgWnd =
                new DialogMsgWindowView(Message.ApplicationName, Message.DialogMsgWnd_ExitText, DialogMsgWindowView.MessageTypeEnum.WARNING, Message.OKBtnTxt, Message.CancelBtnTxt_Cancel);

            //Set the owner of the message box.
            dlgWnd.Owner = Application.Current.MainWindow;
            // The result is true only when the confirm command ran; any other close returns false.
            if (dlgWnd.ShowDialog().Value)
            {
                // The current page gets its Cancel call before the main window closes.
                CurrentPageViewModel.Cancel();
                Application.Current.MainWindow.Close();
            }
        }

        private void About()
        {
            AboutWindowView aboutWnd = new AboutWindowView();
            aboutWnd.Owner = Application.Current.MainWindow;
            aboutWnd.ShowDialog();
        }

        private void Update()
        {
            if (!string.IsNullOrEmpty(this.mUpdateUrl))
            {
                // Process.Start with a URL opens it with the default handler; nothing happens
                // until the background check has stored a URL.
                System.Diagnostics.Process.Start(this.mUpdateUrl);
            }
        }

        private bool DoNotShowUpdateDialog
        {
            get
            {
                bool value;
                // A missing or unparsable setting leaves value false, so the dialog is shown. For
                // example, "True" suppresses it and "yes" does not.
                bool.TryParse(ConfigurationManager.AppSettings["DoNotShowUpdateDialog"], out value);
                return value;
            }
        }

        #region PageInfo

        /// <summary>
        /// State of one wizard step. IsCurrent and IsCompleted notify only on real changes; Title
        /// and Uri are set once when the list is built.
        /// </summary>
        public class PageInfo : PropertyChangedNotifier
        {
            public string Title { get; set; }

            public bool IsCurrent
            {
                get
                {
                    return mIsCurrent;
                }
                set
                {
                    if (value != mIsCurrent)
                    {
                        mIsCurrent = value;
                        RaisePropertyChanged("IsCurrent");
                    }
                }
            }
            private bool mIsCurrent;

            public bool IsCompleted
            {
                get
                {
                    return mIsCompleted;
                }
                set
                {
                    if (value != mIsCompleted)
                    {
                        mIsCompleted = value;
                        RaisePropertyChanged("IsCompleted");
                    }
                }
            }
            private bool mIsCompleted;

            public Uri Uri { get; set; }
        }

        #endregion
    }
}
