/*
 * Checks small helpers: IP address parsing, zeroing of an unpacked password, whether the logger
 * writes a file, and how the message queue replaces messages by key.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Crypto;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.Utilities;
using Xunit;

namespace Obrotro.LTSRAssistant.Tests
{
    public class UtilitiesTests
    {
        [Theory]
        [InlineData("127.0.0.1", true)]
        [InlineData("::1", true)]
        [InlineData("1", false)]
        [InlineData("10.1.2", false)]
        [InlineData("xenserver1", false)]
        public void OnlyWholeAddressesAreAddresses(string text, bool isAddress)
        {
            // Only complete IPv4 or IPv6 addresses parse. Shortened forms such as "1" and "10.1.2"
            // are refused, as are host names, and address is null whenever parsing fails.
            Assert.Equal(isAddress, HostnameUtilities.TryParseIPAddress(text, out var address));
            Assert.Equal(isAddress, address != null);
        }

        [Fact]
        public void UnpackedPasswordIsZeroedWhenFreed()
        {
            var secure = TestSite.Secure("secret");
            secure.Unpack(out string plain);
            Assert.Equal("secret", plain);

            var handle = GCHandle.Alloc(plain, GCHandleType.Pinned);
            // Six characters of two bytes each give 12 bytes, which clears the whole text of the
            // pinned string in place.
            CryptoUtils.FreeGCHandleAndZeroMemory(handle, secure.Length * sizeof(char));
            Assert.Equal(new string('\0', 6), plain);
            // A handle that was never allocated must be accepted without throwing.
            CryptoUtils.FreeGCHandleAndZeroMemory(new GCHandle(), 12);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LogFileIsWrittenOnlyWhenLoggingToFile(bool logToFile)
        {
            string log = Path.Combine(TestSite.Start(logToFile: logToFile), "temp", "LTSRAssistant.log");
            Logger.TraceWarning("test", "warning {0}", 42);
            // Shutdown comes before the read; with LogToFile false, no file holding the line may
            // exist.
            LTSRAssistantService.Instance.Shutdown();
            Assert.Equal(logToFile, File.Exists(log) && File.ReadAllText(log).Contains("[WARNING] test: warning 42"));
        }

        [Fact]
        public void MessageQueueKeepsOneMessagePerKey()
        {
            var queue = new DisplayableMessageQueue();
            queue.PostMessage("a", "first", DisplayableMessageQueue.SeverityLevel.Progress);
            queue.PostMessage("b", "other", DisplayableMessageQueue.SeverityLevel.Info);
            queue.PostMessage("a", "second", DisplayableMessageQueue.SeverityLevel.Error);
            // Posting to key a again replaces its text and severity but keeps its place ahead of
            // b.
            Assert.Equal(new[] { "a second Error", "b other Info" }, queue.Select(m => $"{m.Key} {m.Text} {m.Severity}"));
            queue.RemoveMessage("a");
            Assert.Equal("b", queue.Single().Key);
        }
    }
}
