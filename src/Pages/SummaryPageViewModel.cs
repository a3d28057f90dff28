/*
 * Backs the summary page: it shows the machines found so far, grouped by component type, and
 * offers a command that saves the scan configuration to an XML file the user picks. ScanSummary
 * reads Model's delivery controller and its baseline and compatible component collections once,
 * when it is constructed, and sorts each machine name into one list per MachineType. SaveCfgCmd
 * runs SaveCfg, which opens a save dialog and passes the chosen path to
 * Model.SaveScanConfiguration.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Input;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Common;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    internal class SummaryPageViewModel : PageViewModelBase
    {
        public SummaryPageViewModel()
        {
            NextTxt = Message.NextBtnTxt_Scan;
            // The summary is built only here, so it reflects Model as it is when this view model
            // is created; because the setter is private, later changes to Model's components are
            // not shown unless this class assigns a new ScanSummary.
            ScanSummaryData = new ScanSummary();
            SaveCfgCmd = new RelayCommand(SaveCfg, true);
        }

        // Binding properties
        public ScanSummary ScanSummaryData { get; private set; }

        // Commands
        public ICommand SaveCfgCmd { get; private set; }

        // Methods
        private void SaveCfg()
        {
            // The using block disposes the dialog once it closes, whichever button the user
            // pressed.
            using (var sfd = new SaveFileDialog())
            {
                // Asks the user to confirm before an existing file with the chosen name is
                // replaced.
                sfd.OverwritePrompt = true;
                sfd.FileName = StaticMethods.GenerateScanCfgFileName();
                // Only .xml files are listed in the dialog, matching the format of the saved
                // configuration.
                sfd.Filter = "Scan Configuration (*.xml)|*.xml";

                // Cancelling or closing the dialog writes nothing; any exception thrown by
                // SaveScanConfiguration propagates out of the command.
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    Model.SaveScanConfiguration(sfd.FileName);
                }
            }
        }

        // Classes
        public class ScanSummary
        {
            public ScanSummary()
            {
                // Copied as a plain string at construction, so later changes to
                // Model.DeliveryController are not reflected.
                DeliveryController = Model.DeliveryController;

                // Filling in Baseline components list
                foreach (var item in Model.BaselineComponents)
                {
                    // Each case creates its list on the first matching machine and appends to it
                    // afterwards, so a type with no machines keeps a null list rather than an
                    // empty one. For example, baseline items (Storefront, SF1), (Storefront, SF2)
                    // and (Pvs, P1) give StorefrontList [SF1, SF2], PVSList [P1] and leave every
                    // other baseline list null. Machine names are appended as they come, so a
                    // duplicate name appears twice.
                    switch (item.Component)
                    {
                        case MachineType.ObrotroDirector:
                            if (ObrotroDirectorList == null)
                            {
                                ObrotroDirectorList = new List<string>();
                            }
                            ObrotroDirectorList.Add(item.Machine);
                            break;

                        case MachineType.ObrotroStudio:
                            if (ObrotroStudioList == null)
                            {
                                ObrotroStudioList = new List<string>();
                            }
                            ObrotroStudioList.Add(item.Machine);
                            break;

                        case MachineType.GPMX:
                            if (GPMXList == null)
                            {
                                GPMXList = new List<string>();
                            }
                            GPMXList.Add(item.Machine);
                            break;

                        case MachineType.Pvs:
                            if (PVSList == null)
                            {
                                PVSList = new List<string>();
                            }
                            PVSList.Add(item.Machine);
                            break;

                        case MachineType.XenServer:
                            if (XenServerList == null)
                            {
                                XenServerList = new List<string>();
                            }
                            XenServerList.Add(item.Machine);
                            break;

                        case MachineType.SessionRecording:
                            if (SessionRecordingList == null)
                            {
                                SessionRecordingList = new List<string>();
                            }
                            SessionRecordingList.Add(item.Machine);
                            break;

                        case MachineType.Storefront:
                            if (StorefrontList == null)
                            {
                                StorefrontList = new List<string>();
                            }
                            StorefrontList.Add(item.Machine);
                            break;

                        case MachineType.Ups:
                            if (UPSList == null)
                            {
                                UPSList = new List<string>();
                            }
                            UPSList.Add(item.Machine);
                            break;

                        default:
                            // Unknown types are logged and skipped rather than thrown, so one
                            // unexpected component does not stop the page from building. Called
                            // from a constructor, GetCurrentMethod().Name reports ".ctor".
                            Logger.TraceWarning(MethodBase.GetCurrentMethod().Name, "Unrecognized baseline MachineType : {0}", item.Component);
                            break;
                    }
                }

                // Filling in Compatible components list
                foreach (var item in Model.CompatibleComponents)
                {
                    // Only the six compatible types below are recognised here. A baseline type
                    // such as Storefront that appears in this collection falls to the default
                    // branch and is not listed.
                    switch (item.Component)
                    {
                        case MachineType.AppDNA:
                            if (AppDNAList == null)
                            {
                                AppDNAList = new List<string>();
                            }
                            AppDNAList.Add(item.Machine);
                            break;
                        case MachineType.HDXRealTimeOptimizationPack:
                            if (HDXRealTimeOptimizationPackList == null)
                            {
                                HDXRealTimeOptimizationPackList = new List<string>();
                            }
                            HDXRealTimeOptimizationPackList.Add(item.Machine);
                            break;

                        case MachineType.LicenseServer:
                            if (LicenseServerList == null)
                            {
                                LicenseServerList = new List<string>();
                            }
                            LicenseServerList.Add(item.Machine);
                            break;

                        case MachineType.ProfileManagement:
                            if (ProfileManagementList == null)
                            {
                                ProfileManagementList = new List<string>();
                            }
                            ProfileManagementList.Add(item.Machine);
                            break;

                        case MachineType.SCOMMPServer:
                            if (SCOMMPServerList == null)
                            {
                                SCOMMPServerList = new List<string>();
                            }
                            SCOMMPServerList.Add(item.Machine);
                            break;

                        case MachineType.BrowserContentRedirection:
                            if (BrowserContentRedirectionList == null)
                            {
                                BrowserContentRedirectionList = new List<string>();
                            }
                            BrowserContentRedirectionList.Add(item.Machine);
                            break;

                        default:
                            // Same handling as the baseline loop: the item is logged and left out
                            // of every list.
                            Logger.TraceWarning(MethodBase.GetCurrentMethod().Name, "Unrecognized compatible MachineType : {0}", item.Component);
                            break;
                    }
                }
            }

            /// <summary>
            /// Holds whatever Model.DeliveryController held at construction, including null.
            /// </summary>
            public string DeliveryController { get; private set; }

            /// <summary>
            /// This and each list below is null when the scan found no machine of that type, so
            /// bindings and any code reading them must allow for null as well as for a populated
            /// list.
            /// </summary>
            public List<string> ObrotroDirectorList { get; private set; }

            public List<string> ObrotroStudioList { get; private set; }

            public List<string> GPMXList { get; private set; }

            public List<string> PVSList { get; private set; }

            public List<string> XenServerList { get; private set; }

            public List<string> SessionRecordingList { get; private set; }

            public List<string> StorefrontList { get; private set; }

            public List<string> UPSList { get; private set; }

            /// <summary>
            /// The lists from here on are filled only from Model.CompatibleComponents; the ones
            /// above come only from Model.BaselineComponents.
            /// </summary>
            public List<string> AppDNAList { get; private set; }

            public List<string> HDXRealTimeOptimizationPackList { get; private set; }

            public List<string> LicenseServerList { get; private set; }

            public List<string> SCOMMPServerList { get; private set; }

            public List<string> ProfileManagementList { get; private set; }

            public List<string> BrowserContentRedirectionList { get; private set; }
        }
    }
}
