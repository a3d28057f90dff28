using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Obrotro.LTSRAssistant.Crypto.Extensions;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.BusinessLogic
{
    /// <summary>
    /// The program's services: the log, the working folders, certificate pinning and the upload
    /// package of a finished scan.
    /// </summary>
    public sealed class LTSRAssistantService
    {
        private readonly object mPinLock = new object();

        private LTSRAssistantService()
        {
        }

        public static LTSRAssistantService Instance { get; } = new LTSRAssistantService();

        /// <summary>
        /// Raised for a server certificate that failed validation and is not pinned.
        /// </summary>
        public event EventHandler<CertificatePinningEventArgs> CertificatePinningEvent;

        /// <summary>
        /// The upload package's path; the file exists only once UIEndScan has made it.
        /// </summary>
        public string ReportCISPackage => TempDirectory == null ? null : Path.Combine(TempDirectory, "ReportCISPackage.zip");

        internal string TempDirectory { get; private set; }

        internal string DataDirectory { get; private set; }

        /// <summary>
        /// The folder of the last scan's report.
        /// </summary>
        internal string ReportFolder { get; private set; }

        private string PinnedCertificatesFile => Path.Combine(DataDirectory, "PinnedCertificates.txt");

        /// <summary>
        /// Keeps the folders and starts the log with a header naming this copy of the program.
        /// </summary>
        public void Initialize(LoggingConfiguration loggingConfiguration, string name, string version, string fileVersion,
            string description, string productTitle, DateTime deploymentDate, string tempDirectory, string dataDirectory)
        {
            TempDirectory = tempDirectory;
            DataDirectory = dataDirectory;
            Directory.CreateDirectory(tempDirectory);
            Directory.CreateDirectory(dataDirectory);
            Logger.Start(loggingConfiguration, Path.Combine(tempDirectory, name + ".log"));
            Logger.TraceInfo(name, "{0} {1} (file version {2}) started: {3}; deployed {4:u}", productTitle, version, fileVersion, description, deploymentDate);
            Logger.TraceInfo(name, "Temp directory: {0}; data directory: {1}", tempDirectory, dataDirectory);
        }

        public void Shutdown()
        {
            Logger.TraceInfo(GetType().Name, "Shut down.");
            Logger.Stop();
        }

        /// <summary>
        /// A new folder for a scan's report, under the temp directory.
        /// </summary>
        internal string CreateReportFolder()
        {
            ReportFolder = Path.Combine(TempDirectory, "Report_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
            Directory.CreateDirectory(ReportFolder);
            return ReportFolder;
        }

        /// <summary>
        /// Makes the upload package of the finished scan's report.
        /// </summary>
        public void UIEndScan()
        {
            if (ReportFolder != null)
            {
                ComplianceReport.Package(ReportFolder, ReportCISPackage);
            }
        }

        /// <summary>
        /// A certificate that failed validation passes when it is pinned, or when a handler of
        /// CertificatePinningEvent accepts it; it is then pinned by its SHA-256 hash.
        /// </summary>
        internal bool ValidateServerCertificate(Uri requestUri, X509Certificate certificate, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            var certificate2 = new X509Certificate2(certificate);
            string hash = certificate2.GetCertificateSHA256Hash();
            lock (mPinLock)
            {
                if (File.Exists(PinnedCertificatesFile) && File.ReadAllLines(PinnedCertificatesFile).Contains(hash))
                {
                    return true;
                }
                var args = new CertificatePinningEventArgs(requestUri, certificate2);
                CertificatePinningEvent?.Invoke(this, args);
                if (args.AbortConnection)
                {
                    Logger.TraceWarning(GetType().Name, "Certificate {0} of {1} refused.", hash, requestUri);
                    return false;
                }
                File.AppendAllLines(PinnedCertificatesFile, new[] { hash });
                return true;
            }
        }
    }
}
