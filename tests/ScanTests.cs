/*
 * Runs whole scans through the Model against hosts on loopback addresses, then checks the HTML
 * compliance report, cancelling, rescanning and the report packages. SiteModel starts the service
 * in a new folder and lists a controller, five baseline entries and one compatible entry before
 * InitializeParameters. Scans finish in the background, so each test polls with WaitForScan before
 * reading ComplianceReportHtml.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.UI.Models;
using Xunit;

namespace Obrotro.LTSRAssistant.Tests
{
    public class ScanTests
    {
        private static Model SiteModel()
        {
            TestSite.Start();
            var model = TestSite.EmptyModel();
            model.DeliveryController = "localhost:18080";
            model.BaselineComponents.Add("localhost", MachineType.ObrotroStudio, null, null);
            // A second Studio entry is allowed because the machine text differs, even though both
            // name the local host.
            model.BaselineComponents.Add("127.0.0.1", MachineType.ObrotroStudio, null, null);
            model.BaselineComponents.Add("localhost", MachineType.Pvs, null, null);
            // Nothing listens on this loopback address.
            model.BaselineComponents.Add("127.0.0.2", MachineType.Storefront, null, null);
            model.BaselineComponents.Add("localhost", MachineType.XenServer, "root", TestSite.Secure("xen-password"));
            model.CompatibleComponents.Add("localhost", MachineType.LicenseServer, null, null);
            model.InitializeParameters();
            return model;
        }

        [Fact]
        public void ScanReportsEachComponentsCompliance()
        {
            var model = SiteModel();
            model.Scan();
            TestSite.WaitForScan(model);

            Assert.Equal(100, model.ScanProgressPercent);
            var rows = TestSite.ReportRows(File.ReadAllText(model.ComplianceReportHtml));
            // The Delivery Controller comes first, then one row for each entry in list order, with
            // baseline entries before compatible ones.
            Assert.Equal(7, rows.Length);
            Assert.Equal(new[] { "localhost:18080", "Delivery Controller", "7.15.4000", "7.15.4000", "Compliant" }, rows[0]);
            Assert.Equal(new[] { "localhost", "ObrotroStudio", "7.15.5000", "7.15.4000", "Compliant" }, rows[1]);
            // 7.6.0 is below 7.15.4000 only when version parts are compared as numbers (6 < 15);
            // compared as text it would look newer.
            Assert.Equal(new[] { "127.0.0.1", "ObrotroStudio", "7.6.0", "7.15.4000", "Not compliant" }, rows[2]);
            // An empty found version is reported as Not installed.
            Assert.Equal(new[] { "localhost", "Pvs", "", "7.15.15", "Not installed" }, rows[3]);
            Assert.Equal("127.0.0.2", rows[4][0]);
            // The unreachable Storefront host gets some other status: it is neither empty nor any
            // of the three results.
            Assert.DoesNotContain(rows[4][4], new[] { "", "Compliant", "Not compliant", "Not installed" });
            Assert.Equal(new[] { "localhost", "XenServer", "7.1.2", "7.1.2", "Compliant" }, rows[5]);
            // A found version above the required one (11.16 over 11.15) still counts as compliant.
            Assert.Equal(new[] { "localhost", "LicenseServer", "11.16", "11.15", "Compliant" }, rows[6]);
        }

        [Fact]
        public void CancelledScanStopsBeforeTheLastMachine()
        {
            var model = SiteModel();
            model.Scan();
            // Cancelling right after starting stops the scan before it covers every entry, yet a
            // report is still written.
            model.CancelScan();
            TestSite.WaitForScan(model);
            Assert.True(model.ScanProgressPercent < 100);
            Assert.True(TestSite.ReportRows(File.ReadAllText(model.ComplianceReportHtml)).Length < 7);
        }

        [Fact]
        public void RescanAndPackagesHoldTheReport()
        {
            var model = SiteModel();
            model.Scan();
            TestSite.WaitForScan(model);
            string firstReport = model.ComplianceReportHtml;
            model.Rescan();
            // Rescan clears the completed flag at once and writes its report to a different file.
            Assert.False(model.IsScanCompleted);
            TestSite.WaitForScan(model);
            Assert.NotEqual(firstReport, model.ComplianceReportHtml);

            var service = LTSRAssistantService.Instance;
            // After UIEndScan, both ReportCISPackage and a package saved beside it must each hold
            // exactly one entry, and its text must equal the report HTML.
            service.UIEndScan();
            string saved = Path.Combine(Path.GetDirectoryName(service.ReportCISPackage), "saved.zip");
            model.SaveComplianceReportPackage(saved);
            foreach (string package in new[] { service.ReportCISPackage, saved })
            {
                using (var zip = ZipFile.OpenRead(package))
                using (var reader = new StreamReader(zip.Entries.Single().Open()))
                {
                    Assert.Equal(File.ReadAllText(model.ComplianceReportHtml), reader.ReadToEnd());
                }
            }
        }
    }
}
