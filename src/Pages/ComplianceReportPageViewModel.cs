/*
 * Drives the compliance scan page. The constructor starts a scan through the shared model, and a
 * thread-pool thread polls the model for progress, copying the percent, message and report into
 * bindable properties. Once the model reports completion, the polling thread waits until
 * HtmlContent is assigned from outside. It then marks the page finished and, when a report package
 * file exists, starts the upload dialogs on the UI thread. Rescan resets every bindable value and
 * restarts the same scan-then-poll sequence, and the save, browser and upload commands act on the
 * results.
 */
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Common;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.UI.Upload;
using Obrotro.LTSRAssistant.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    class ComplianceReportPageViewModel : PageViewModelBase
    {
        #region Properties

        public ICommand ViewInBrowserCmd { get; private set; }

        public ICommand SaveReportCmd { get; private set; }

        public ICommand UploadReportCmd { get; private set; }

        public ICommand RescanCmd { get; private set; }

        public bool IsScanCompleted { get; private set; }

        /// <summary>
        /// The getter is private and this class only ever sets it to null, so a non-null value must
        /// come from outside. ShowProgress waits for that value before declaring the scan complete.
        /// </summary>
        public object HtmlContent
        {
            private get;
            set;
        }

        public int ScanProgressPercent { get; private set; }

        public string ScanProgressMessage { get; private set; }

        /// <summary>
        /// Stays null until the polling thread copies it from the model after the scan ends, and
        /// Rescan resets it to null. SaveReport relies on that null to do nothing before a report
        /// exists.
        /// </summary>
        public string ComplianceReportHtml { get; private set; }

        #endregion

        #region Constructor

        public ComplianceReportPageViewModel()
        {
            // Hides the Next and Back buttons that the base constructor made visible.
            NextVisibility = Visibility.Hidden;
            BackVisibility = Visibility.Hidden;
            HtmlContent = null;
            IsScanCompleted = false;

            ViewInBrowserCmd = new RelayCommand(ViewInBrowser);
            SaveReportCmd = new RelayCommand(SaveReport);
            UploadReportCmd = new RelayCommand(UploadReport);
            RescanCmd = new RelayCommand(Rescan);

            // Parameters are initialized before Scan, and the poller starts only after Scan
            // returns, so it reads the model state of this scan.
            Model.InitializeParameters();
            Model.Scan();

            Action progressAction = delegate
            {
                ShowProgress();
            };
            // Delegate BeginInvoke runs ShowProgress on a thread-pool thread, so the UI thread
            // stays free while the loop sleeps and polls.
            progressAction.BeginInvoke(null, null);
        }

        #endregion

        #region Overridden Methods

        public override void Cancel()
        {
            // Forwards to the model whatever the button label is, including after the label has
            // become Finish.
            Model.CancelScan();
        }

        #endregion

        #region Methods

        private void Rescan()
        {
            // HtmlContent must be cleared so the new ShowProgress waits for a fresh assignment
            // instead of passing its wait loop at once.
            HtmlContent = null;
            IsScanCompleted = false;
            ScanProgressPercent = 0;
            ScanProgressMessage = null;
            ComplianceReportHtml = null;

            CancelTxt = Messages.Message.CancelBtnTxt_Cancel;

            RaisePropertyChanged("ScanProgressPercent");
            RaisePropertyChanged("ScanProgressMessage");
            RaisePropertyChanged("ComplianceReportHtml");
            RaisePropertyChanged("IsScanCompleted");
            // These properties are auto-implemented without notification, so each reset is
            // announced explicitly.
            RaisePropertyChanged("CancelTxt");

            Model.Rescan();

            Action progressAction = delegate
            {
                ShowProgress();
            };

            progressAction.BeginInvoke(null, null);
        }

        private void ShowProgress()
        {
            // Polls the model every 200 ms until it reports completion. If the scan has already
            // completed, the loop body never runs, and the final values below are still copied.
            while (!Model.IsScanCompleted)
            {
                Thread.Sleep(200);

                ScanProgressPercent = Model.ScanProgressPercent;
                ScanProgressMessage = Model.ScanProgressMessage;

                RaisePropertyChanged("ScanProgressPercent");
                RaisePropertyChanged("ScanProgressMessage");

                // Invoking an empty action at Background priority blocks this thread until the
                // dispatcher has handled its higher-priority queued work. The property changes
                // just raised therefore reach the view before polling continues.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate() { }));
            }

            LTSRAssistantService.Instance.UIEndScan();

            // Copied once more after the loop, because the last read inside the loop may come
            // before the model's final percent and message.
            ScanProgressPercent = Model.ScanProgressPercent;
            ScanProgressMessage = Model.ScanProgressMessage;

            RaisePropertyChanged("ScanProgressPercent");
            RaisePropertyChanged("ScanProgressMessage");

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate() { })); 

            ComplianceReportHtml = Model.ComplianceReportHtml;

            RaisePropertyChanged("ComplianceReportHtml");

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate() { }));

            // Pauses for a second, then waits in 100 ms steps, with no time limit, until
            // HtmlContent is assigned. The page is not marked complete before that.
            Thread.Sleep(1000);

            while (HtmlContent == null)
            {
                Thread.Sleep(100);
            }

            IsScanCompleted = true;

            // if scan is completed, then change the text on Cancel button to Finish
            CancelTxt = Messages.Message.CancelBtnTxt_Finish;

            RaisePropertyChanged("IsScanCompleted");
            RaisePropertyChanged("CancelTxt");

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate() { }));

            // The upload command follows the package file. When the file exists, the command is
            // enabled and the upload dialogs open straight away on the UI thread; otherwise the
            // command is disabled.
            if (File.Exists(LTSRAssistantService.Instance.ReportCISPackage))
            {
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    // Re-enabled here, since an earlier scan without a package disabled it.
                    (UploadReportCmd as RelayCommand).IsEnabled = true;
                    UploadReport();
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    (UploadReportCmd as RelayCommand).IsEnabled = false;
                }));
            }                 
        }

        private void ViewInBrowser()
        {
            // Passes the report value to Process.Start, which opens it with the program the shell
            // associates with it.
            Process.Start(ComplianceReportHtml);
        }

        private void SaveReport()
        {
            // No report exists before a scan finishes or right after Rescan, so there is nothing
            // to save.
            if (string.IsNullOrEmpty(ComplianceReportHtml))
            {
                return;
            }

            using (SaveFileDialog saveDlg = new SaveFileDialog())
            {
                saveDlg.OverwritePrompt = true;
                saveDlg.FileName = StaticMethods.GenerateComplianceReportFileName();
                saveDlg.Filter = "Compliance Report (*.zip)|*.zip";

                if (saveDlg.ShowDialog() == DialogResult.OK)
                {
                    // The model writes the package to the chosen path; the dialog has already
                    // asked for confirmation of any overwrite.
                    Model.SaveComplianceReportPackage(saveDlg.FileName);
                }
            }
        }

        private void UploadReport()
        {
            string reportPackage = LTSRAssistantService.Instance.ReportCISPackage;

            if (File.Exists(reportPackage))
            {
                UploadWarning uploadWarningWin = new UploadWarning(reportPackage)
                {
                    Owner = Application.Current.MainWindow
                };

                // ShowDialog returns a nullable bool, and only a true result, meaning the warning
                // was confirmed, leads on to the authentication dialog.
                if (uploadWarningWin.ShowDialog().Value)
                {
                    UploadAuthUI authUI = new UploadAuthUI(reportPackage)
                    {
                        Owner = Application.Current.MainWindow
                    };

                    authUI.ShowDialog();
                }
            }
            else
            {
                // A missing package shows no dialog; the case is only written to the error trace.
                Logger.TraceErr(MethodInfo.GetCurrentMethod(), "Upload package doesn't exist. Package: {0}", reportPackage);
            }
        }

        #endregion
    }
}
