/*
 * Checks the shared Model's configuration handling. A scan configuration saved and loaded back
 * restores the controller and both lists but no passwords, and entry lists refuse duplicates and
 * report replace positions. The validators refuse bad input with GenericLTSRAssistantException,
 * and files that are missing or unreadable are refused the same way. Every test works on the one
 * Model.Instance, so each starts from TestSite.EmptyModel.
 */
using System.IO;
using System.Linq;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.UI.Models;
using Obrotro.LTSRAssistant.Utilities;
using Xunit;

namespace Obrotro.LTSRAssistant.Tests
{
    public class ModelTests
    {
        [Fact]
        public void SavedConfigurationLoadsBackWithoutPasswords()
        {
            var model = TestSite.EmptyModel();
            model.DeliveryController = "dc1.example.local:8080";
            model.BaselineComponents.Add("director1", MachineType.ObrotroDirector, null, null);
            model.BaselineComponents.Add("xen1", MachineType.XenServer, "root", TestSite.Secure("secret-password"));
            model.CompatibleComponents.Add("licensing1", MachineType.LicenseServer, null, null);
            string file = Path.Combine(TestSite.Start(), "scan.xml");
            model.SaveScanConfiguration(file);
            // The password given to xen1 must not reach the file in plain text, although the user
            // name may.
            Assert.DoesNotContain("secret-password", File.ReadAllText(file));

            // EmptyModel returns the same singleton that model refers to. Calling it here clears
            // the lists and controller that the load must restore, and it resets the option to
            // Normal.
            TestSite.EmptyModel();
            // Custom is set again because with Normal the file is not read, as the last test
            // shows.
            model.CurrentConfigurationOption = Model.ConfigurationOption.Custom;
            model.ScanConfigurationFile = file;
            model.LoadScanConfiguration();

            Assert.Equal("dc1.example.local:8080", model.DeliveryController);
            // A null user name interpolates as empty, hence the trailing space after director1;
            // entries come back in the order they were added.
            Assert.Equal(new[] { "director1 ObrotroDirector ", "xen1 XenServer root" },
                model.BaselineComponents.Select(e => $"{e.Machine} {e.Component} {e.UserName}"));
            Assert.Equal("licensing1 LicenseServer", model.CompatibleComponents.Select(e => $"{e.Machine} {e.Component}").Single());
            // Passwords are not stored, so every loaded entry has a null password, xen1 included.
            Assert.All(model.BaselineComponents.Concat(model.CompatibleComponents), e => Assert.Null(e.Password));
        }

        [Fact]
        public void EntriesAreKnownByMachineIgnoringCaseAndComponent()
        {
            var list = TestSite.EmptyModel().BaselineComponents;
            list.Add("alpha", MachineType.Pvs, null, null);
            list.Add("beta", MachineType.Pvs, null, null);
            // This is accepted although the machine matches alpha ignoring case, because the
            // component differs: an entry is identified by its machine, compared
            // case-insensitively, together with its component.
            list.Add("ALPHA", MachineType.Storefront, null, null);
            // The machine matches alpha ignoring case and the component is the same, so this is a
            // duplicate.
            Assert.Throws<GenericLTSRAssistantException>(() => list.Add("Alpha", MachineType.Pvs, null, null));
            // Renaming beta to a name already listed is refused as a duplicate too.
            Assert.Throws<GenericLTSRAssistantException>(() => list.Replace("beta", MachineType.Pvs, null, null, "alpha", MachineType.Pvs, null, null));

            // A replaced entry keeps its place; one that is not listed is not found.
            Assert.Equal(1, list.Replace("BETA", MachineType.Pvs, null, null, "gamma", MachineType.Pvs, "user", null));
            // delta is not listed, so Replace returns a negative index instead of throwing.
            Assert.True(list.Replace("delta", MachineType.Pvs, null, null, "epsilon", MachineType.Pvs, null, null) < 0);
            list.Remove("alpha", MachineType.Pvs, null, null);
            // Removing alpha moves gamma to the front; the Storefront entry for ALPHA survives
            // because only the Pvs entry matched.
            Assert.Equal(new[] { "gamma Pvs user", "ALPHA Storefront " }, list.Select(e => $"{e.Machine} {e.Component} {e.UserName}"));
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("", true)]
        [InlineData("controller.example.local", true)]
        [InlineData("controller:8080", true)]
        [InlineData("contr oller", false)]
        [InlineData("-controller", false)]
        [InlineData("controller:0", false)]
        [InlineData("controller:65536", false)]
        [InlineData("controller:80:80", false)]
        public void AdminAddressIsHostOrHostAndPort(string address, bool valid)
        {
            // Null and empty pass. Otherwise the text must be a host with at most one port from 1
            // to 65535, so a space, a leading hyphen, port 0, port 65536 and a second colon are
            // all refused.
            var exception = Record.Exception(() => Model.Instance.ValidateDeliveryControllerAdminAddress(address));
            Assert.Equal(valid, exception == null);
            Assert.True(valid || exception is GenericLTSRAssistantException);
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("machine-1.example.local", true)]
        [InlineData("machine_1", false)]
        [InlineData("machine:80", false)]
        [InlineData("machine.", false)]
        public void MachineNameFollowsDnsRules(string name, bool valid)
        {
            // Null passes; an underscore, a port suffix and a trailing dot are refused.
            var exception = Record.Exception(() => Model.Instance.ValidateMachineName(name));
            Assert.Equal(valid, exception == null);
            Assert.True(valid || exception is GenericLTSRAssistantException);
        }

        [Fact]
        public void MissingOrMalformedConfigurationIsRefused()
        {
            var model = TestSite.EmptyModel();
            string folder = TestSite.Start();
            string missing = Path.Combine(folder, "missing.xml");
            Assert.Throws<GenericLTSRAssistantException>(() => model.ValidateFilePath(missing));

            // With the normal option no file is read.
            model.ScanConfigurationFile = missing;
            model.LoadScanConfiguration();

            model.CurrentConfigurationOption = Model.ConfigurationOption.Custom;
            // With Custom set, the same missing file makes the load throw.
            Assert.Throws<GenericLTSRAssistantException>(() => model.LoadScanConfiguration());
            string malformed = Path.Combine(folder, "malformed.xml");
            // Well-formed XML that names an unknown component type is refused.
            File.WriteAllText(malformed, "<ScanConfiguration><BaselineComponents><Component Machine=\"m\" Type=\"NoSuchType\" /></BaselineComponents></ScanConfiguration>");
            model.ScanConfigurationFile = malformed;
            Assert.Throws<GenericLTSRAssistantException>(() => model.LoadScanConfiguration());
            // Truncated XML is refused with the same exception type.
            File.WriteAllText(malformed, "<ScanConfiguration");
            Assert.Throws<GenericLTSRAssistantException>(() => model.LoadScanConfiguration());
        }
    }
}
