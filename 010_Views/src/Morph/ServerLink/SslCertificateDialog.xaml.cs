using System.Windows;
using Morph.CSContracts.Network;

namespace Morph.ServerLink
{
    /// <summary>
    /// Edits the certificate a server link accepts though it does not validate: whether the link accepts one, and
    /// the SHA-256 fingerprint of that certificate (ServerLinkManager hands it to the server client's certificate
    /// check). OK writes both to the link; Cancel leaves it as it was.
    /// </summary>
    internal partial class SslCertificateDialog
    {
        private CSContracts.ServerLink.ServerLink _serverLink;

        public SslCertificateDialog()
        {
            InitializeComponent();
        }

        public static bool EditServerLink(CSContracts.ServerLink.ServerLink serverLink, Window owner)
        {
            var dialog = new SslCertificateDialog { Owner = owner, _serverLink = serverLink };
            dialog.chkAllowInvalid.IsChecked = serverLink.AllowInvalidSslCertificate;
            dialog.txtFingerprint.Text = serverLink.CertificateFingerprint ?? string.Empty;
            dialog.txtFingerprint.IsEnabled = serverLink.AllowInvalidSslCertificate;
            return dialog.ShowDialog() ?? false;
        }

        private void chkAllowInvalid_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            txtFingerprint.IsEnabled = chkAllowInvalid.IsChecked == true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool allow = chkAllowInvalid.IsChecked == true;
            // The fingerprint is checked only when a certificate is accepted; a wrong one keeps the dialog open.
            if (allow && !SslCertificatesWhitelistValidatorsInternal.IsFingerprintValid(txtFingerprint.Text, out var message))
            {
                MessageDialogs.ShowError(message, this);
                return;
            }

            _serverLink.AllowInvalidSslCertificate = allow;
            _serverLink.CertificateFingerprint = allow ? txtFingerprint.Text.Trim() : null;
            DialogResult = true;
        }
    }
}
