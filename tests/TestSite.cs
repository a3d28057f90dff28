using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.UI.Models;
using Obrotro.LTSRAssistant.Utilities;
using Xunit;

// The model and the service are singletons, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrotro.LTSRAssistant.Tests
{
    /// <summary>
    /// Starts the service on fresh folders, answers its certificate question as a user would, and
    /// empties the model. The hosts are stubs/SiteStandIn, started by the README's test command.
    /// </summary>
    internal static class TestSite
    {
        internal static int CertificateQuestions;
        internal static bool AcceptCertificates;

        static TestSite()
        {
            LTSRAssistantService.Instance.CertificatePinningEvent += (sender, e) =>
            {
                CertificateQuestions++;
                e.AbortConnection = !AcceptCertificates;
            };
        }

        internal static string RepositoryRoot
        {
            get
            {
                var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(directory.FullName, "stubs")))
                {
                    directory = directory.Parent;
                }
                return directory.FullName;
            }
        }

        /// <summary>
        /// Initializes the service as the program does, in a new folder that it returns.
        /// </summary>
        internal static string Start(bool logToFile = false, bool acceptCertificates = true)
        {
            string folder = Path.Combine(Path.GetTempPath(), "LTSRAssistant.Tests", Guid.NewGuid().ToString("N"));
            CertificateQuestions = 0;
            AcceptCertificates = acceptCertificates;
            LTSRAssistantService.Instance.Initialize(new LoggingConfiguration { LogToFile = logToFile }, "LTSRAssistant", "1.0.0.0",
                "1.0.0.0", "tests", "LTSR Assistant", DateTime.Now, Path.Combine(folder, "temp"), Path.Combine(folder, "data"));
            return folder;
        }

        internal static Model EmptyModel()
        {
            var model = Model.Instance;
            foreach (var list in new[] { model.BaselineComponents, model.CompatibleComponents })
            {
                foreach (var entry in list.ToList())
                {
                    list.Remove(entry.Machine, entry.Component, entry.UserName, entry.Password);
                }
            }
            model.DeliveryController = null;
            model.CurrentConfigurationOption = Model.ConfigurationOption.Normal;
            return model;
        }

        internal static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        internal static void WaitForScan(Model model)
        {
            for (int wait = 0; wait < 600 && !model.IsScanCompleted; wait++)
            {
                Thread.Sleep(100);
            }
            Assert.True(model.IsScanCompleted, "the scan did not finish in a minute");
        }

        /// <summary>
        /// The report's rows: machine, component, version found, version required, status.
        /// </summary>
        internal static string[][] ReportRows(string html) =>
            Regex.Matches(html, "<tr>(<td>(.*?)</td>){5}</tr>").Cast<Match>()
                .Select(m => m.Groups[2].Captures.Cast<Capture>().Select(c => System.Net.WebUtility.HtmlDecode(c.Value)).ToArray())
                .ToArray();
    }
}
