using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Obrotro.LTSRAssistant.Crypto.Extensions
{
    public static class CertificateExtensions
    {
        /// <summary>
        /// The SHA-256 hash of the certificate's DER bytes, as upper-case hex.
        /// </summary>
        public static string GetCertificateSHA256Hash(this X509Certificate2 certificate)
        {
            using (var sha256 = SHA256.Create())
            {
                return System.BitConverter.ToString(sha256.ComputeHash(certificate.RawData)).Replace("-", string.Empty);
            }
        }
    }
}
