/*
 * Checks that ReportUploader sends a package only when given the right account, and that
 * SelfUpdateChecker reports an update only when its service answers with a newer version.
 */
using System;
using System.IO;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.Utilities;
using Xunit;

namespace Obrotro.LTSRAssistant.Tests
{
    public class UploadAndUpdateTests
    {
        [Fact]
        public void UploadNeedsTheUploadAccount()
        {
            string package = Path.Combine(TestSite.Start(), Guid.NewGuid().ToString("N") + ".zip");
            var bytes = Guid.NewGuid().ToByteArray();
            // Random bytes under a random file name let the upload be matched byte for byte with
            // the copy in the repository's uploads folder.
            File.WriteAllBytes(package, bytes);

            ReportUploader.Upload(package, "uploader", TestSite.Secure("upload-password"));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(TestSite.RepositoryRoot, "stubs", "SiteStandIn", "uploads", Path.GetFileName(package))));

            var exception = Assert.Throws<GenericLTSRAssistantException>(() => ReportUploader.Upload(package, "uploader", TestSite.Secure("wrong")));
            // A wrong password shows up as the Upload_Refused message.
            Assert.Equal(Message.Upload_Refused, exception.Message);
        }

        [Fact]
        public void UpdateIsAvailableOnlyWhenTheServiceNamesANewerVersion()
        {
            var checker = new SelfUpdateChecker();
            checker.CheckForUpdate();
            Assert.True(checker.IsUpdateAvailable);
            Assert.Equal("https://support.vendor.example/downloads", checker.UpdateUrl);
            // The dialog text names the newer version on offer.
            Assert.Contains("9.0.0.0", checker.DialogMessage);

            // Nothing listens on port 1: no answer means no update.
            checker = new SelfUpdateChecker("http://127.0.0.1:1/update");
            checker.CheckForUpdate();
            Assert.False(checker.IsUpdateAvailable);
        }
    }
}
