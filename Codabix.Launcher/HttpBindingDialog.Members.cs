using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Interop;

namespace BackupDialogs
{
    internal sealed partial class HttpBindingDialog
    {
        private sealed partial class CertificateEntry
        {
            public X509Certificate2 GetCertificate() => this.certificate;
        }

        /// <summary>Shows the certificate chosen from the store.</summary>
        private void RefreshCertificatesButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CertificateComboBox.SelectedItem is CertificateEntry entry)
                X509Certificate2UI.DisplayCertificate(entry.GetCertificate(), new WindowInteropHelper(this).Handle);
        }
    }
}
