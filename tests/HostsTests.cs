/*
 * Tests the host checks against a site on loopback: the Delivery Controller test, XenServer login,
 * certificate pinning and ping. Failures are expected as GenericLTSRAssistantException, and their
 * messages are compared with the Message text formatted the same way the code under test formats
 * it.
 */
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.UI.Models;
using Obrotro.LTSRAssistant.Utilities;
using Xunit;

namespace Obrotro.LTSRAssistant.Tests
{
    public class HostsTests
    {
        [Fact]
        public void ControllerTestPassesOnlyForAnAnsweringController()
        {
            var model = TestSite.EmptyModel();
            model.DeliveryController = "localhost:18080";
            model.TestDeliveryControllerConnection();

            // The stand-in's other machine answers but runs no controller.
            model.DeliveryController = "127.0.0.1:18080";
            var exception = Assert.Throws<GenericLTSRAssistantException>(() => model.TestDeliveryControllerConnection());
            Assert.Equal(string.Format(Message.DeliveryControllerPage_NotDeliveryController, "127.0.0.1:18080"), exception.Message);

            model.DeliveryController = "localhost:1";
            exception = Assert.Throws<GenericLTSRAssistantException>(() => model.TestDeliveryControllerConnection());
            // StartsWith with an empty placeholder, because the rest of the message carries the
            // failing exception's own text.
            Assert.StartsWith(string.Format(Message.DeliveryControllerPage_TestConnFailed, "localhost:1", string.Empty), exception.Message);
        }

        [Fact]
        public void XenServerLoginNeedsTheAccountsPassword()
        {
            TestSite.Start();
            new XenServerTester("localhost", "root", TestSite.Secure("xen-password")).DisconnectXenServer();
            // A wrong password gets a 401, which XenServerTester reports as a failed login rather
            // than as unreachable.
            var exception = Assert.Throws<GenericLTSRAssistantException>(() => new XenServerTester("localhost", "root", TestSite.Secure("wrong")));
            Assert.Equal(string.Format(Message.XenServer_LoginFailed, "localhost"), exception.Message);
        }

        [Fact]
        public void UntrustedCertificateIsAskedAboutUntilPinned()
        {
            TestSite.Start(acceptCertificates: false);
            Assert.Throws<GenericLTSRAssistantException>(() => new XenServerTester("localhost", "root", TestSite.Secure("xen-password")));
            // The refused certificate was asked about once, and the login failed.
            Assert.Equal(1, TestSite.CertificateQuestions);

            TestSite.AcceptCertificates = true;
            new XenServerTester("localhost", "root", TestSite.Secure("xen-password")).DisconnectXenServer();
            // Accepting counts as a second question; this answer is the one that gets kept.
            Assert.Equal(2, TestSite.CertificateQuestions);

            // The answer is kept: a pinned certificate passes without a question.
            TestSite.AcceptCertificates = false;
            new XenServerTester("localhost", "root", TestSite.Secure("xen-password")).DisconnectXenServer();
            // The count stays at 2 although answers are now refused, so the kept certificate was
            // not asked about again.
            Assert.Equal(2, TestSite.CertificateQuestions);
        }

        [Fact]
        public void PingFindsAnAnsweringMachineOnly()
        {
            Model.Instance.PingMachine("localhost");
            // The reserved .invalid domain never resolves, so this ping must fail.
            Assert.Throws<GenericLTSRAssistantException>(() => Model.Instance.PingMachine("no-such-machine.invalid"));
        }
    }
}
