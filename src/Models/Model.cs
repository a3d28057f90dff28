/*
 * Holds the wizard's shared state in one instance: the Delivery Controller address, the baseline
 * and compatible component lists, the scan configuration choice and file, and the scan progress.
 * Pages check input with the Validate, Ping and Test methods, which report failure by throwing
 * GenericLTSRAssistantException with a displayable message. LoadScanConfiguration and
 * SaveScanConfiguration move the controller and the lists to and from an XML file, without
 * passwords. Scan takes a snapshot of the targets on the calling thread, then RunScan queries each
 * one on a background task, filling a ComplianceReport and updating the progress properties.
 * InitializeParameters resets that progress before a new scan, as Rescan does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.UI.Models
{
    /// <summary>
    /// The wizard's state, shared by every page: the pages, the Delivery Controller, the component
    /// lists, the scan configuration file and the scan.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Custom makes LoadScanConfiguration read ScanConfigurationFile; Normal leaves the entries
        /// as they are.
        /// </summary>
        public enum ConfigurationOption
        {
            Normal,
            Custom,
        }

        /// <summary>
        /// A read-only view of one entry; the collection replaces entries rather than editing them.
        /// </summary>
        public interface IMachineComponent
        {
            string Machine { get; }

            MachineType Component { get; }

            string UserName { get; }

            SecureString Password { get; }
        }

        /// <summary>
        /// An entry is known by its machine (ignoring case) and component; a second entry with both
        /// is refused with a GenericLTSRAssistantException.
        /// </summary>
        public interface IMachineComponentCollection : IEnumerable<IMachineComponent>
        {
            IMachineComponent Add(string machine, MachineType component, string userName, SecureString password);

            /// <summary>
            /// Matches only the machine (ignoring case) and the component; userName and password
            /// are not compared, and an absent entry is ignored.
            /// </summary>
            void Remove(string machine, MachineType component, string userName, SecureString password);

            /// <summary>
            /// Replaces the old entry in its place; returns its index, negative when it is not found.
            /// </summary>
            int Replace(string oldMachine, MachineType oldComponent, string oldUserName, SecureString oldPassword,
                string machine, MachineType component, string userName, SecureString password);
        }

        /// <summary>
        /// Host names by DNS rules: 1 to 253 characters in all, in dot-separated labels of 1 to 63
        /// letters, digits or hyphens, each starting and ending with a letter or digit; "dc01.corp"
        /// passes, while "-dc01" and "dc01." fail.
        /// </summary>
        private static readonly Regex sHostNameRegex = new Regex(
            @"^(?=.{1,253}$)[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*$");

        /// <summary>
        /// Set by CancelScan on the caller's thread and read by the background loop in RunScan;
        /// volatile, so the loop sees the change without a lock.
        /// </summary>
        private volatile bool mIsScanCancelled;

        private Model()
        {
        }

        /// <summary>
        /// The single instance; the constructor is private, so every page shares this state.
        /// </summary>
        public static Model Instance { get; } = new Model();

        #region Pages and components

        /// <summary>
        /// The wizard's pages in order: each title with its page view.
        /// </summary>
        public IList<KeyValuePair<string, Uri>> Pages { get; } = new List<KeyValuePair<string, Uri>>
        {
            Page(Message.PageTitle_Welcome, "WelcomePageView"),
            Page(Message.PageTitle_LoadConfiguration, "LoadConfigurationPageView"),
            Page(Message.PageTitle_DeliveryController, "DeliveryControllerPageView"),
            Page(Message.PageTitle_BaselineComponents, "BaselineComponentsPageView"),
            Page(Message.PageTitle_CompatibleComponents, "CompatibleComponentsPageView"),
            Page(Message.PageTitle_Summary, "SummaryPageView"),
            Page(Message.PageTitle_ComplianceReport, "ComplianceReportPageView"),
        };

        /// <summary>
        /// Fixed type sets; the scan does not consult them and uses each entry's own Component
        /// instead.
        /// </summary>
        public MachineType[] BaselineComponentTypes { get; } =
        {
            MachineType.ObrotroDirector, MachineType.ObrotroStudio, MachineType.GPMX, MachineType.Pvs,
            MachineType.XenServer, MachineType.SessionRecording, MachineType.Storefront, MachineType.Ups,
        };

        public MachineType[] CompatibleComponentTypes { get; } =
        {
            MachineType.AppDNA, MachineType.HDXRealTimeOptimizationPack, MachineType.LicenseServer,
            MachineType.ProfileManagement, MachineType.SCOMMPServer, MachineType.BrowserContentRedirection,
        };

        /// <summary>
        /// Only LoadScanConfiguration replaces either list as a whole; otherwise the lists change
        /// through Add, Remove and Replace.
        /// </summary>
        public IMachineComponentCollection BaselineComponents { get; private set; } = new MachineComponentCollection();

        public IMachineComponentCollection CompatibleComponents { get; private set; } = new MachineComponentCollection();

        /// <summary>
        /// The Delivery Controller's admin address: "host" or "host:port".
        /// </summary>
        public string DeliveryController { get; set; }

        #endregion

        #region Checks

        /// <summary>
        /// "host" or "host:port"; null or empty passes.
        /// </summary>
        public void ValidateDeliveryControllerAdminAddress(string address)
        {
            // Null or empty returns without a check; Scan then skips the controller.
            if (string.IsNullOrEmpty(address))
            {
                return;
            }
            // Splits on every colon: "dc01:8080" gives two parts and "dc01:80:1" gives three,
            // which is refused, as is any IPv6 literal.
            var parts = address.Split(':');
            // The port must be plain digits between 1 and 65535, since NumberStyles.None allows no
            // sign or spaces and a value too large fails TryParse: "dc01:" and "dc01:0" fail,
            // "dc01:443" passes.
            if (parts.Length > 2
                || !sHostNameRegex.IsMatch(parts[0])
                || (parts.Length == 2 && !(int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int port) && port >= 1 && port <= 65535)))
            {
                throw new GenericLTSRAssistantException(string.Format(Message.DeliveryControllerPage_InvalidAddress, address));
            }
        }

        /// <summary>
        /// A host name by DNS rules; null or empty passes.
        /// </summary>
        public void ValidateMachineName(string name)
        {
            if (!string.IsNullOrEmpty(name) && !sHostNameRegex.IsMatch(name))
            {
                throw new GenericLTSRAssistantException(string.Format(Message.Machine_InvalidName, name));
            }
        }

        public void PingMachine(string name)
        {
            try
            {
                // The using block releases the Ping on every path, including the throw below.
                using (var ping = new Ping())
                {
                    // Waits at most 3000 ms; a timeout comes back as a status such as TimedOut
                    // rather than as an exception, and is reported with that status.
                    var reply = ping.Send(name, 3000);
                    if (reply.Status != IPStatus.Success)
                    {
                        throw new GenericLTSRAssistantException(string.Format(Message.Machine_PingFailed, name, reply.Status));
                    }
                }
            }
            catch (Exception exception) when (exception is PingException || exception is System.Net.Sockets.SocketException)
            {
                // Only PingException and SocketException are wrapped here, so the
                // GenericLTSRAssistantException thrown above passes through unchanged; the inner
                // exception's message is preferred when there is one.
                throw new GenericLTSRAssistantException(
                    string.Format(Message.Machine_PingFailed, name, (exception.InnerException ?? exception).Message), exception);
            }
        }

        /// <summary>
        /// Passes when the controller answers and lists a Delivery Controller among its components.
        /// </summary>
        public void TestDeliveryControllerConnection()
        {
            Dictionary<string, string> components;
            try
            {
                // A connection or HTTP failure (WebException) or an unreadable reply
                // (XmlException) becomes a displayable error; any other exception propagates as it
                // is.
                components = SiteClient.GetComponents(ControllerComponentsUri(DeliveryController));
            }
            catch (Exception exception) when (exception is WebException || exception is XmlException)
            {
                throw new GenericLTSRAssistantException(
                    string.Format(Message.DeliveryControllerPage_TestConnFailed, DeliveryController, exception.Message), exception);
            }
            // A machine that answers but lacks the "DeliveryController" key in its reply is
            // refused as not being a Delivery Controller.
            if (!components.ContainsKey(Baseline.DeliveryController))
            {
                throw new GenericLTSRAssistantException(string.Format(Message.DeliveryControllerPage_NotDeliveryController, DeliveryController));
            }
        }

        #endregion

        #region Scan configuration

        public ConfigurationOption CurrentConfigurationOption { get; set; }

        public string ScanConfigurationFile { get; set; }

        /// <summary>
        /// Null or empty passes; otherwise the file must exist.
        /// </summary>
        public void ValidateFilePath(string path)
        {
            // File.Exists is also false for a folder or an inaccessible path, which gives the same
            // not-found message.
            if (!string.IsNullOrEmpty(path) && !File.Exists(path))
            {
                throw new GenericLTSRAssistantException(Message.LoadConfigurationPage_FileNotFound);
            }
        }

        /// <summary>
        /// With Custom, replaces the controller and both lists by the file's; with Normal, nothing.
        /// </summary>
        public void LoadScanConfiguration()
        {
            // With Normal, ScanConfigurationFile is not read and the current entries stay.
            if (CurrentConfigurationOption != ConfigurationOption.Custom)
            {
                return;
            }
            try
            {
                // Both lists are read into new collections before anything is assigned, so a file
                // that fails part-way leaves the controller and the current lists unchanged.
                var root = XDocument.Load(ScanConfigurationFile).Root;
                // Elements takes every BaselineComponents element under the root, and their
                // Component children are merged into one collection; a repeated machine and type
                // throws from Add.
                var baselineComponents = ReadComponents(root.Elements("BaselineComponents"));
                var compatibleComponents = ReadComponents(root.Elements("CompatibleComponents"));
                // A missing attribute gives null, so Scan skips the controller.
                DeliveryController = (string)root.Attribute("DeliveryController");
                BaselineComponents = baselineComponents;
                CompatibleComponents = compatibleComponents;
            }
            catch (Exception exception) when (!(exception is GenericLTSRAssistantException))
            {
                // Any other failure, such as a missing or malformed file or an unknown or missing
                // Type, is wrapped with its message; the filter excludes a duplicate entry's
                // GenericLTSRAssistantException, so that passes unchanged.
                throw new GenericLTSRAssistantException(string.Format(Message.LoadConfigurationPage_InvalidFile, exception.Message), exception);
            }
        }

        /// <summary>
        /// Writes the controller and each entry's machine, type and user name; never a password.
        /// </summary>
        public void SaveScanConfiguration(string path)
        {
            // A null controller is written as an empty attribute, which loads back as an empty
            // string, so a scan still skips it; Save overwrites any file at path.
            new XDocument(
                new XElement("ScanConfiguration",
                    new XAttribute("DeliveryController", DeliveryController ?? string.Empty),
                    new XElement("BaselineComponents", BaselineComponents.Select(ToElement)),
                    new XElement("CompatibleComponents", CompatibleComponents.Select(ToElement))))
                .Save(path);
        }

        /// <summary>
        /// Type holds the enum's name, which ReadComponents parses back; a null user name adds no
        /// attribute, because XElement skips null content.
        /// </summary>
        private static XElement ToElement(IMachineComponent entry) =>
            new XElement("Component",
                new XAttribute("Machine", entry.Machine),
                new XAttribute("Type", entry.Component),
                entry.UserName == null ? null : new XAttribute("UserName", entry.UserName));

        private static MachineComponentCollection ReadComponents(IEnumerable<XElement> lists)
        {
            var collection = new MachineComponentCollection();
            foreach (var element in lists.Elements("Component"))
            {
                // Loaded entries always have a null password; a missing Machine attribute throws
                // XmlException, which LoadScanConfiguration wraps.
                collection.Add(
                    (string)element.Attribute("Machine") ?? throw new XmlException("A component has no Machine."),
                    (MachineType)Enum.Parse(typeof(MachineType), (string)element.Attribute("Type")),
                    (string)element.Attribute("UserName"),
                    null);
            }
            return collection;
        }

        #endregion

        #region Scan

        /// <summary>
        /// Written by the background scan; InitializeParameters resets these properties and the
        /// report path.
        /// </summary>
        public bool IsScanCompleted { get; private set; }

        public int ScanProgressPercent { get; private set; }

        public string ScanProgressMessage { get; private set; }

        /// <summary>
        /// The last scan's report file.
        /// </summary>
        public string ComplianceReportHtml { get; private set; }

        /// <summary>
        /// Also clears the cancel flag; a scan started after CancelScan without this call would
        /// write an empty report and finish at once.
        /// </summary>
        public void InitializeParameters()
        {
            mIsScanCancelled = false;
            IsScanCompleted = false;
            ScanProgressPercent = 0;
            ScanProgressMessage = null;
            ComplianceReportHtml = null;
        }

        /// <summary>
        /// Scans in the background the controller, then each baseline and compatible entry.
        /// </summary>
        public void Scan()
        {
            // Targets are gathered on the calling thread, so the background scan works on a
            // snapshot, and later changes to the lists or the controller do not affect it.
            var targets = new List<(string Machine, string Type, bool IsBaseline, Func<Dictionary<string, string>> Query)>();
            if (!string.IsNullOrEmpty(DeliveryController))
            {
                // Copied into a local so the query uses the address as it is when Scan is called.
                string controller = DeliveryController;
                // The controller is scanned first and counted as a baseline component, so its
                // version must match the required major and minor.
                targets.Add((controller, Baseline.DeliveryController, true, () => SiteClient.GetComponents(ControllerComponentsUri(controller))));
            }
            foreach (var entry in BaselineComponents)
            {
                targets.Add((entry.Machine, entry.Component.ToString(), true, ComponentsQuery(entry)));
            }
            foreach (var entry in CompatibleComponents)
            {
                // false: a compatible component only needs a version not older than the required
                // one.
                targets.Add((entry.Machine, entry.Component.ToString(), false, ComponentsQuery(entry)));
            }
            // Returns at once; progress is seen through ScanProgressPercent, ScanProgressMessage
            // and IsScanCompleted.
            Task.Run(() => RunScan(targets));
        }

        /// <summary>
        /// Stops the scan before its next machine.
        /// </summary>
        public void CancelScan() => mIsScanCancelled = true;

        /// <summary>
        /// Resets progress and the cancel flag, then starts a new scan with the current entries.
        /// </summary>
        public void Rescan()
        {
            InitializeParameters();
            Scan();
        }

        /// <summary>
        /// Zips the whole folder of the last report, not just the HTML file, replacing any package
        /// already at path.
        /// </summary>
        public void SaveComplianceReportPackage(string path) =>
            ComplianceReport.Package(Path.GetDirectoryName(ComplianceReportHtml), path);

        /// <summary>
        /// XenServers are read through a session with the entry's credentials, other machines with
        /// the machine request.
        /// </summary>
        private static Func<Dictionary<string, string>> ComponentsQuery(IMachineComponent entry)
        {
            // For a XenServer, the query opens a session with the entry's user name and password
            // when it runs, and the finally block disconnects it even when reading the components
            // throws.
            if (entry.Component == MachineType.XenServer)
            {
                return () =>
                {
                    var xenServer = new XenServerTester(entry.Machine, entry.UserName, entry.Password);
                    try
                    {
                        return xenServer.GetComponents();
                    }
                    finally
                    {
                        xenServer.DisconnectXenServer();
                    }
                };
            }
            return () => SiteClient.GetComponents(
                new UriBuilder("http", entry.Machine, int.Parse(ConfigurationManager.AppSettings["MachineQueryPort"]), "components").Uri);
        }

        private void RunScan(List<(string Machine, string Type, bool IsBaseline, Func<Dictionary<string, string>> Query)> targets)
        {
            // Baseline.xml is read once per scan, and every row's required version comes from it.
            var baseline = new Baseline();
            var report = new ComplianceReport();
            // Cancellation is checked before each target, so the query in progress finishes and
            // its row is kept.
            for (int index = 0; index < targets.Count && !mIsScanCancelled; index++)
            {
                var target = targets[index];
                ScanProgressMessage = string.Format(Message.Scan_Progress, target.Machine);
                string versionFound = null;
                string status;
                try
                {
                    // A reply without the type gives not installed; otherwise Baseline.Complies
                    // decides. With 7.15.0 required, for example, 7.15.3 complies as a baseline
                    // component, 7.16.0 complies only as a compatible one, and an unparsable
                    // version does not comply.
                    status = !target.Query().TryGetValue(target.Type, out versionFound) ? Message.Report_NotInstalled
                        : baseline.Complies(target.Type, versionFound, target.IsBaseline) ? Message.Report_Compliant
                        : Message.Report_NotCompliant;
                }
                catch (Exception exception)
                {
                    // The row shows why the machine could not be read.
                    status = exception.Message;
                }
                // The controller's internal type key is shown under its display name; versionFound
                // stays null when the type was missing or the query threw, which gives an empty
                // cell.
                report.AddRow(target.Machine, target.Type == Baseline.DeliveryController ? Message.Report_DeliveryController : target.Type,
                    versionFound, baseline.RequiredVersion(target.Type), status);
                // Integer division: with 3 targets the percent goes 33, 66, 100; with no targets
                // the loop never runs, so there is no division by zero.
                ScanProgressPercent = (index + 1) * 100 / targets.Count;
            }
            // The report is written even after a cancel, holding the rows scanned so far, in a new
            // folder for each scan.
            ComplianceReportHtml = report.Write(LTSRAssistantService.Instance.CreateReportFolder());
            // After a cancel, the message keeps its last value.
            if (!mIsScanCancelled)
            {
                ScanProgressMessage = Message.Scan_Completed;
            }
            // Set last, after the report path has been stored.
            IsScanCompleted = true;
        }

        #endregion

        /// <summary>
        /// The controller's components request; port 80 when the admin address names none.
        /// </summary>
        private static Uri ControllerComponentsUri(string adminAddress) => new Uri("http://" + adminAddress + "/components");

        /// <summary>
        /// Views are addressed by relative URIs such as /Pages/WelcomePageView.xaml.
        /// </summary>
        private static KeyValuePair<string, Uri> Page(string title, string view) =>
            new KeyValuePair<string, Uri>(title, new Uri("/Pages/" + view + ".xaml", UriKind.Relative));

        #region Entries

        /// <summary>
        /// Immutable after construction; Replace swaps in a new entry instead of editing one.
        /// </summary>
        private class MachineComponentEntry : IMachineComponent
        {
            public MachineComponentEntry(string machine, MachineType component, string userName, SecureString password)
            {
                Machine = machine;
                Component = component;
                UserName = userName;
                Password = password;
            }

            public string Machine { get; private set; }

            public MachineType Component { get; private set; }

            public string UserName { get; private set; }

            public SecureString Password { get; private set; }
        }

        private class MachineComponentCollection : IMachineComponentCollection
        {
            /// <summary>
            /// Kept in insertion order, which enumeration returns and Replace preserves.
            /// </summary>
            private readonly List<IMachineComponent> mEntries = new List<IMachineComponent>();

            public IMachineComponent Add(string machine, MachineType component, string userName, SecureString password)
            {
                // -1 matches no index, so any existing entry with the same machine and component
                // refuses the add.
                RefuseListed(machine, component, -1);
                var entry = new MachineComponentEntry(machine, component, userName, password);
                mEntries.Add(entry);
                return entry;
            }

            public void Remove(string machine, MachineType component, string userName, SecureString password)
            {
                int index = IndexOf(machine, component);
                if (index >= 0)
                {
                    mEntries.RemoveAt(index);
                }
            }

            public int Replace(string oldMachine, MachineType oldComponent, string oldUserName, SecureString oldPassword,
                string machine, MachineType component, string userName, SecureString password)
            {
                int index = IndexOf(oldMachine, oldComponent);
                if (index >= 0)
                {
                    // Passing its own index lets a replacement keep the same machine and
                    // component, for example renaming "dc01" to "DC01" or changing only the
                    // credentials; a clash with another entry throws and leaves the list
                    // unchanged.
                    RefuseListed(machine, component, index);
                    mEntries[index] = new MachineComponentEntry(machine, component, userName, password);
                }
                // When the old entry is absent, nothing is checked or changed and -1 is returned.
                return index;
            }

            public IEnumerator<IMachineComponent> GetEnumerator() => mEntries.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            /// <summary>
            /// Machine names compare ordinally ignoring case, so "DC01" and "dc01" are the same
            /// machine for one component, while one machine may appear once per component type.
            /// </summary>
            private int IndexOf(string machine, MachineType component) =>
                mEntries.FindIndex(e => e.Component == component && string.Equals(e.Machine, machine, StringComparison.OrdinalIgnoreCase));

            private void RefuseListed(string machine, MachineType component, int replacedIndex)
            {
                int index = IndexOf(machine, component);
                if (index >= 0 && index != replacedIndex)
                {
                    throw new GenericLTSRAssistantException(string.Format(Message.Machine_DuplicateEntry, machine, component));
                }
            }
        }

        #endregion
    }
}
