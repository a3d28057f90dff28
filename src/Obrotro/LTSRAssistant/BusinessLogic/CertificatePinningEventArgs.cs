using System;
using System.Security.Cryptography.X509Certificates;

namespace Obrotro.LTSRAssistant.BusinessLogic
{
    /// <summary>
    /// Asks whether to trust a server certificate that failed validation; the connection is
    /// aborted unless a handler sets AbortConnection to false.
    /// </summary>
    public class CertificatePinningEventArgs : EventArgs
    {
        public CertificatePinningEventArgs(Uri requestUri, X509Certificate certificate)
        {
            RequestUri = requestUri;
            Certificate = certificate;
            AbortConnection = true;
        }

        public Uri RequestUri { get; private set; }

        public X509Certificate Certificate { get; private set; }

        public bool AbortConnection { get; set; }
    }
}
