/*
 * Dialog that shows a certificate for a request URI and returns true from Ok or false from Cancel
 * through DialogResult. The window binds to itself. Its read-only properties work out subject,
 * issuer, expiry and SHA-256 hash from the stored certificate on every read. A further command
 * opens the system certificate viewer.
 */
using System;
using System.Windows.Input;
using Obrotro.LTSRAssistant.UI.Common;
using System.Security.Cryptography.X509Certificates;
using Obrotro.LTSRAssistant.Crypto.Extensions;
using System.Windows.Interop;

namespace Obrotro.LTSRAssistant.UI.Windows
{
    /// <summary>
    /// Interaction logic for CertificatePinWindowView.xaml
    /// </summary>
    public partial class CertificatePinWindowView
    {
        public Uri RequestUri { get; private set; }
        public String Subject
        {
            // Subject and Issuer both ask for the simple name; the second GetNameInfo argument
            // chooses the issuer's name instead of the subject's. Every property reads the field
            // through an X509Certificate2 cast.
            get { return (this.mCertificate as X509Certificate2).GetNameInfo(X509NameType.SimpleName, false); }
        }
        public String Issuer
        {
            get { return (this.mCertificate as X509Certificate2).GetNameInfo(X509NameType.SimpleName, true); }
        }
        public DateTime NotAfter
        {
            // X509Certificate2.NotAfter is in local time, so it is converted to UTC and shows the
            // same instant on any machine.
            get { return (this.mCertificate as X509Certificate2).NotAfter.ToUniversalTime(); }
        }
        public string Hash
        {
            get { return (this.mCertificate as X509Certificate2).GetCertificateSHA256Hash(); }
        }

        public ICommand OkCmd { get; private set; }
        public ICommand CancelCmd { get; private set; }
        public ICommand ViewCertificateCmd { get; private set; }

        private X509Certificate mCertificate;

        public CertificatePinWindowView(Uri requestUri, X509Certificate certificate)
        {
            InitializeComponent();
            MouseLeftButtonDown += (c, e) => DragMove();
            this.RequestUri = requestUri;
            this.mCertificate = certificate;
            this.OkCmd = new RelayCommand(Ok, true);
            this.CancelCmd = new RelayCommand(Cancel, true);
            this.ViewCertificateCmd = new RelayCommand(ViewCertificate, true);
            DataContext = this;
        }

        private void Ok()
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and becomes
            // ShowDialog's return value.
            this.DialogResult = true;
        }

        private void Cancel()
        {
            this.DialogResult = false;
        }

        private void ViewCertificate()
        {
            // The handle from WindowInteropHelper makes this WPF window the parent of the Win32
            // certificate viewer.
            X509Certificate2UI.DisplayCertificate(this.mCertificate as X509Certificate2, new WindowInteropHelper(this).Handle);
        }
    }
}
