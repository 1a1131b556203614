/*
 * Edits one HTTP or HTTPS binding for the web server in a WPF window, which then returns the
 * result through a callback and GetBinding. The constructor fills the controls from an existing
 * binding (which may be null) and switches between two layouts based on webServerMode. In app mode
 * it lists private-key certificates from two local-machine stores, wrapped in CertificateEntry. In
 * the other mode it works with a PFX blob and password. Handlers for scheme changes, browsing,
 * password edits and OK keep the shared pfxBlob, the certificate list and the visible controls
 * consistent. OK builds a new binding, validates it and hands it to the callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using Codabix;
using Codabix.Environment;
using Codabix.Host;
using Lorvirix;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using TaskDialog = System.Windows.Forms.TaskDialog;
using TaskDialogIcon = System.Windows.Forms.TaskDialogIcon;
using TaskDialogPage = System.Windows.Forms.TaskDialogPage;
using TaskDialogStartupLocation = System.Windows.Forms.TaskDialogStartupLocation;

namespace BackupDialogs
{
    internal sealed partial class HttpBindingDialog : Window
    {
        private sealed partial class CertificateEntry
        {
            private readonly X509Certificate2 certificate;

            private readonly string name;

            private readonly string expires;

            private readonly string thumbprint;

            private readonly bool isWebhostingStore;

            /// <summary>
            /// Picks a display name by falling back from FriendlyName to the simple name and then
            /// to the DNS name. The expiry date and thumbprint are captured once at construction.
            /// </summary>
            public CertificateEntry(X509Certificate2 certificate, bool isWebhostingStore)
            {
                this.certificate = certificate;
                name = certificate.FriendlyName;
                // The test is true for both a null and an empty string, so either one moves on to
                // the next fallback.
                if (!(name?.Length > 0))
                {
                    name = certificate.GetNameInfo(X509NameType.SimpleName, false);
                }

                if (!(name?.Length > 0))
                {
                    name = certificate.GetNameInfo(X509NameType.DnsName, false);
                }

                // Formats NotAfter with a format string from the string table. The result is the
                // text shown as the expiry.
                expires = certificate.NotAfter.ToString(StringTable.aap(-1196266195));
                thumbprint = certificate.Thumbprint;
                this.isWebhostingStore = isWebhostingStore;
            }

            public string Name => name;

            public string Expires => expires;

            public string Thumbprint => thumbprint;

            /// <summary>
            /// Records which of the two stores the certificate was read from. OK passes this on to
            /// the new binding with the thumbprint.
            /// </summary>
            public bool IsWebhostingStore => isWebhostingStore;

            /// <summary>
            /// The combo box shows entries through ToString, so the list displays the chosen name.
            /// </summary>
            public override string ToString()
            {
                return name;
            }
        }

        private readonly CodabixWebServerMode webServerMode;

        /// <summary>
        /// Holds every entry loaded in app mode. Window_Closed goes through this list to dispose
        /// the certificates, so only entries added here are released.
        /// </summary>
        private readonly List<CertificateEntry> certificates = new List<CertificateEntry>();

        private readonly Action<CodabixHttpBinding> bindingCallback;

        /// <summary>
        /// Starts as the binding passed in and is replaced in OkButton_Click once a valid binding
        /// is built. GetBinding returns it.
        /// </summary>
        private CodabixHttpBinding binding;

        /// <summary>
        /// The raw PFX bytes used outside app mode. It stays null until a binding supplies a blob,
        /// a self-signed certificate is generated, or a file is loaded.
        /// </summary>
        private ReadOnlyMemory<byte>? pfxBlob = null;

        /// <summary>
        /// Built with new string from a span, so each scheme field is its own instance.
        /// IsHttpsSelected compares against these exact instances.
        /// </summary>
        private static readonly string httpScheme = new string(StringTable.aap(-1196265503).AsSpan());

        private static readonly string httpsScheme = new string(StringTable.aap(-1196265478).AsSpan());

        internal Label SchemeLabel;

        internal ComboBox SchemeComboBox;

        internal Label HostnameLabel;

        internal TextBox HostnameTextBox;

        internal TextBlock MessageText;

        internal Label PortLabel;

        internal TextBox PortTextBox;

        internal Label CertificateLabel;

        internal ComboBox CertificateComboBox;

        internal Button RefreshCertificatesButton;

        internal CheckBox DisableOcspStaplingCheckBox;

        internal CheckBox DisableHttp2CheckBox;

        internal CheckBox DisableQuicCheckBox;

        internal CheckBox DisableTlsLegacyCheckBox;

        internal CheckBox DisableTls12CheckBox;

        internal CheckBox DisableTls13CheckBox;

        internal Label CertificateFileLabel;

        internal TextBox CertificateInfoTextBox;

        internal Button BrowseCertificateButton;

        internal Label PfxPasswordLabel;

        internal PasswordBox PfxPasswordBox;

        internal Button ViewCertificateButton;

        internal Button OkButton;

        internal Button CancelButton;

        public HttpBindingDialog(Window owner, CodabixWebServerMode webServerMode, CodabixHttpBinding binding, Action<CodabixHttpBinding> bindingCallback)
        {
            base.Owner = owner;
            InitializeComponent();
            this.webServerMode = webServerMode;
            this.binding = binding;
            this.bindingCallback = bindingCallback;
            // These two string instances are the only combo box items. This is what lets the
            // reference comparison in IsHttpsSelected work.
            System.Collections.Generic.List<string> value = new List<string>
            {
                httpScheme,
                httpsScheme
            };
            SchemeComboBox.ItemsSource = value;
            // webServerMode and binding are assigned before this line. Setting SelectedItem can
            // raise SelectionChanged, and that handler reads webServerMode right away.
            SchemeComboBox.SelectedItem = ((binding != null && binding.IsHttps) ? httpsScheme : httpScheme);
            HostnameTextBox.Text = binding?.Hostname ?? string.Empty;
            // When there is no binding, the port defaults to 80.
            PortTextBox.Text = binding?.Port.ToString() ?? 80.ToString();
            if (webServerMode == CodabixWebServerMode.CODABIX_WEBSERVER_MODE_APP)
            {
                // App mode takes its certificate from a Windows store, so every PFX-related
                // control is hidden.
                CertificateFileLabel.Visibility = (PfxPasswordLabel.Visibility = (CertificateInfoTextBox.Visibility = (PfxPasswordBox.Visibility = (BrowseCertificateButton.Visibility = (ViewCertificateButton.Visibility = Visibility.Hidden)))));
                // The HTTP/2, TLS 1.3, OCSP stapling and QUIC options can only be changed when
                // IsLowerThanWindows10Version1803 is false. The two TLS version options below
                // depend on the 1903 check in the same way.
                DisableHttp2CheckBox.IsEnabled = (DisableTls13CheckBox.IsEnabled = !CodabixOSEnvironment.IsLowerThanWindows10Version1803);
                DisableOcspStaplingCheckBox.IsEnabled = (DisableQuicCheckBox.IsEnabled = DisableHttp2CheckBox.IsEnabled);
                DisableTlsLegacyCheckBox.IsEnabled = (DisableTls12CheckBox.IsEnabled = !CodabixOSEnvironment.IsLowerThanWindows10Version1903);
                // Each option starts from the matching binding flag and is unchecked when there is
                // no binding.
                DisableOcspStaplingCheckBox.IsChecked = binding?.HttpSysHttpsDisableOcspStapling ?? false;
                DisableHttp2CheckBox.IsChecked = binding?.HttpSysHttpsDisableHttp2 ?? false;
                DisableQuicCheckBox.IsChecked = binding?.HttpSysHttpsDisableQuic ?? false;
                DisableTlsLegacyCheckBox.IsChecked = binding?.HttpSysHttpsDisableTlsLegacy ?? false;
                DisableTls12CheckBox.IsChecked = binding?.HttpSysHttpsDisableTls12 ?? false;
                DisableTls13CheckBox.IsChecked = binding?.HttpSysHttpsDisableTls13 ?? false;
                CertificateEntry item = null;
                // Makes two passes. Pass 0 reads the first store name and pass 1 reads the second,
                // marked as the webhosting store. Both come from LocalMachine.
                for (int i = 0; i < 2; i++)
                {
                    bool isWebhostingStore = i == 1;
                    using X509Store x509Store = new X509Store(isWebhostingStore ? StringTable.aap(-1196266180) : StringTable.aap(-1196266203), StoreLocation.LocalMachine);
                    try
                    {
                        // OpenExistingOnly makes a missing store throw CryptographicException
                        // instead of creating the store. That pass is then skipped.
                        x509Store.Open(OpenFlags.OpenExistingOnly);
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        continue;
                    }

                    X509Certificate2Collection storeCertificates = x509Store.Certificates;
                    foreach (X509Certificate2 certificate in storeCertificates)
                    {
                        // A certificate without a private key cannot serve HTTPS. It is disposed
                        // at once because no entry will own it.
                        if (!certificate.HasPrivateKey)
                        {
                            certificate.Dispose();
                            continue;
                        }

                        CertificateEntry entry = new CertificateEntry(certificate, isWebhostingStore);
                        certificates.Add(entry);
                        // Compares thumbprints with ordinary string equality. If several
                        // certificates match, the last one found in either store is preselected.
                        if ((certificate.Thumbprint == binding?.HttpSysHttpsCertificateThumbprint))
                        {
                            item = entry;
                        }
                    }
                }

                CertificateComboBox.ItemsSource = certificates;
                // With no match, the combo box starts with no selection.
                if(item != null)
                    CertificateComboBox.SelectedItem = item;
            }
            else
            {
                // Outside app mode the store certificate picker and every Http.sys option are
                // hidden. Those check boxes are never set here, so they stay unchecked.
                CertificateLabel.Visibility = (CertificateComboBox.Visibility = (RefreshCertificatesButton.Visibility = (DisableHttp2CheckBox.Visibility = (DisableOcspStaplingCheckBox.Visibility = (DisableQuicCheckBox.Visibility = (DisableTlsLegacyCheckBox.Visibility = (DisableTls12CheckBox.Visibility = (DisableTls13CheckBox.Visibility = Visibility.Hidden))))))));
                MessageText.Inlines.Clear();
                // Replaces the message block with three text runs separated by blank lines, made
                // of two line breaks each.
                MessageText.Inlines.AddRange(new object[4]
                {
                    new Run(StringTable.aap(-1196266289)),
                    new LineBreak(),
                    new LineBreak(),
                    new Run(StringTable.aap(-1196266341))
                });
                MessageText.Inlines.AddRange(new object[3]
                {
                    new LineBreak(),
                    new LineBreak(),
                    new Run(StringTable.aap(-1196266410))
                });
                pfxBlob = binding?.KestrelHttpsCertificatePfxBlob;
                PfxPasswordBox.Password = binding?.KestrelHttpsCertificatePfxPassword ?? string.Empty;
                // Fills the certificate info box and the View button state from the blob and
                // password just loaded.
                UpdateCertificateInfo();
            }
        }

        /// <summary>
        /// Returns the binding confirmed with OK, or the binding given to the constructor if OK
        /// never succeeded.
        /// </summary>
        public CodabixHttpBinding GetBinding()
        {
            CodabixHttpBinding result = binding;
            return result;
        }

        private bool IsHttpsSelected()
        {
            // Compares references against the httpsScheme instance, not text. This is reliable
            // only because the combo box holds exactly that instance.
            bool result = (SchemeComboBox.SelectedItem == (object)httpsScheme);
            return result;
        }

        /// <summary>
        /// Ok Button Click
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All certificate values stay null or false for plain HTTP, so an HTTP binding
                // carries no certificate data.
                bool isHttps = IsHttpsSelected();
                string thumbprint = null;
                bool isWebhostingStore = false;
                ReadOnlyMemory<byte>? pfxData = null;
                string pfxPassword = null;
                if (isHttps)
                {
                    if (webServerMode == CodabixWebServerMode.CODABIX_WEBSERVER_MODE_APP)
                    {
                        // Reads the shown item through SelectionBoxItem. If it is not a
                        // CertificateEntry, the thumbprint is null and the store flag is false.
                        CertificateEntry entry = CertificateComboBox.SelectionBoxItem as CertificateEntry;
                        thumbprint = entry?.Thumbprint;
                        isWebhostingStore = entry?.IsWebhostingStore == true;
                    }
                    else
                    {
                        pfxData = pfxBlob;
                        pfxPassword = PfxPasswordBox.Password;
                    }
                }

                // The text is trimmed before parsing. For example, " 8080 " gives 8080, while
                // "80a" or an empty box throws. The exception is caught below and reported without
                // closing the window.
                if (!int.TryParse(PortTextBox.Text.Trim(), out var port))
                {
                    throw new ArgumentException(StringTable.aap(-1196265482));
                }

                // The hostname is used only while its text box is enabled, otherwise it is empty.
                // All six option flags come from the check boxes in either mode.
                binding = new CodabixHttpBinding(HostnameTextBox.IsEnabled ? HostnameTextBox.Text.Trim() : string.Empty, port, isHttps, CodabixHttpBindingType.CODABIX_HTTP_BINDING_TYPE_UNSPECIFIED, pfxData, pfxPassword, isHttps ? thumbprint : null, isWebhostingStore, DisableHttp2CheckBox.IsChecked == true, DisableOcspStaplingCheckBox.IsChecked == true, DisableQuicCheckBox.IsChecked == true, DisableTlsLegacyCheckBox.IsChecked == true, DisableTls12CheckBox.IsChecked == true, DisableTls13CheckBox.IsChecked == true);
                // Validate runs before the callback and before DialogResult is set. A rejected
                // binding never reaches the caller, and the dialog stays open.
                binding.Validate(webServerMode);
                bindingCallback(binding);
                // Setting DialogResult to true closes a modal window with a positive result. Close
                // handles the case where it is shown another way.
                base.DialogResult = true;
                Close();
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                // Errors from parsing, building, validating or the callback appear in a task
                // dialog centered on this window. The user can then correct the input.
                TaskDialog.ShowDialog(new WindowInteropHelper(this).Handle, new TaskDialogPage
                {
                    Caption = base.Title,
                    Heading = StringTable.aap(-1196265581),
                    Text = ex.Message,
                    Icon = TaskDialogIcon.Error
                }, TaskDialogStartupLocation.CenterOwner);
            }
        }

        /// <summary>
        /// HTTPS Selection Changed
        /// </summary>
        private void SchemeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool isHttps = IsHttpsSelected();
            if (webServerMode == CodabixWebServerMode.CODABIX_WEBSERVER_MODE_APP)
            {
                // In app mode the store picker and the Http.sys options are shown only for HTTPS.
                CertificateLabel.Visibility = (CertificateComboBox.Visibility = (RefreshCertificatesButton.Visibility = (DisableHttp2CheckBox.Visibility = (DisableOcspStaplingCheckBox.Visibility = (DisableQuicCheckBox.Visibility = (DisableTlsLegacyCheckBox.Visibility = (DisableTls12CheckBox.Visibility = (DisableTls13CheckBox.Visibility = (isHttps ? Visibility.Visible : Visibility.Hidden)))))))));
            }
            else
            {
                // Outside app mode the PFX file, password and view controls are shown only for
                // HTTPS.
                CertificateFileLabel.Visibility = (PfxPasswordLabel.Visibility = (CertificateInfoTextBox.Visibility = (PfxPasswordBox.Visibility = (BrowseCertificateButton.Visibility = (ViewCertificateButton.Visibility = ((!isHttps) ? Visibility.Hidden : Visibility.Visible))))));
                if (isHttps)
                {
                    // The first switch to HTTPS with no PFX loaded creates a self-signed
                    // certificate, so the user starts with a working certificate.
                    if (!pfxBlob.HasValue)
                    {
                        try
                        {
                            using X509Certificate2 x509Certificate = Codabix.Host.Host.CodabixHost.GenerateSelfSignedSslCertificate();
                            // The generated certificate is exported with an empty password, so the
                            // password box is cleared to match. UpdateCertificateInfo can then
                            // open the blob.
                            PfxPasswordBox.Password = string.Empty;
                            pfxBlob = x509Certificate.Export(X509ContentType.Pfx, string.Empty);
                        }
                        catch (Exception ex) when (ex.CanCatch())
                        {
                        }
                    }

                    // If generation failed, pfxBlob is still null and this shows the
                    // no-certificate text.
                    UpdateCertificateInfo();
                }
            }

            UpdateRefreshCertificatesButton();
            // The port is swapped only if it is still a default. For example, 80 becomes 443 when
            // switching to HTTPS, while a custom 8080 stays as it is.
            if (PortTextBox.Text == 80.ToString() || PortTextBox.Text == 443.ToString())
            {
                PortTextBox.Text = (isHttps ? 443 : 80).ToString();
            }
        }

        /// <summary>
        /// Certificate Selection Changed
        /// </summary>
        private void CertificateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateRefreshCertificatesButton();
        }

        private void UpdateRefreshCertificatesButton()
        {
            // The Refresh button is enabled only when the certificate combo box is enabled and
            // holds a CertificateEntry.
            RefreshCertificatesButton.IsEnabled = CertificateComboBox.IsEnabled && CertificateComboBox.SelectedItem is CertificateEntry;
        }

        /// <summary>
        /// Open X509 Certificate Window
        /// </summary>
        private void ViewCertificateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using X509Certificate2 certificate = new X509Certificate2(pfxBlob.Value.Span, PfxPasswordBox.Password, X509KeyStorageFlags.UserKeySet);
                // Opens the standard Windows certificate viewer, owned by this window's handle.
                X509Certificate2UI.DisplayCertificate(certificate, new WindowInteropHelper(this).Handle);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                TaskDialog.ShowDialog(new WindowInteropHelper(this).Handle, new TaskDialogPage
                {
                    Heading = StringTable.aap(-1196265546),
                    Text = ex.Message,
                    Caption = base.Title,
                    Icon = TaskDialogIcon.ShieldErrorRedBar
                }, TaskDialogStartupLocation.CenterOwner);
            }
        }

        /// <summary>
        /// Open Dialog for a Pfx File
        /// </summary>
        private void BrowseCertificateButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                DefaultExt = StringTable.aap(-1196265620),
                Filter = StringTable.aap(-1196265607)
            };
            using (OpenFileDialog dialog = openFileDialog)
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string filename = dialog.FileName;
                    try
                    {
                        // The file is only read here. Whether it is a usable PFX is checked
                        // afterwards by UpdateCertificateInfo.
                        pfxBlob = System.IO.File.ReadAllBytes(filename);
                    }
                    catch (Exception ex) when (ex.CanCatch())
                    {
                        TaskDialog.ShowDialog(new WindowInteropHelper(this).Handle, new TaskDialogPage
                        {
                            Heading = StringTable.aap(-1196265681),
                            Text = ex.Message,
                            Caption = base.Title,
                            Icon = TaskDialogIcon.Error
                        }, TaskDialogStartupLocation.CenterOwner);
                        // Returning keeps the previously loaded blob and the certificate info
                        // unchanged after a failed read.
                        return;
                    }

                    UpdateCertificateInfo();
                }
            }
        }

        /// <summary>
        /// Close Window
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            foreach (CertificateEntry item in certificates)
            {
                // Disposes what each entry's GetCertificate returns, covering the store
                // certificates kept in the constructor.
                item.GetCertificate().Dispose();
            }
        }

        /// <summary>
        /// Shows either a placeholder, a summary of the certificate or the load error. The View
        /// button is enabled only when the PFX opens with the current password and contains a
        /// private key.
        /// </summary>
        private void UpdateCertificateInfo()
        {
            bool isValid = false;
            if (!pfxBlob.HasValue)
            {
                CertificateInfoTextBox.Text = StringTable.aap(-1196265768);
            }
            else
            {
                try
                {
                    using X509Certificate2 X509Certificate = new X509Certificate2(pfxBlob.Value.Span, PfxPasswordBox.Password, X509KeyStorageFlags.EphemeralKeySet);
                    if (!X509Certificate.HasPrivateKey)
                    {
                        // A PFX without a private key cannot serve HTTPS. It is reported the same
                        // way as a load error.
                        throw new InvalidOperationException(StringTable.aap(-1196265733));
                    }

                    // The summary combines the DNS name and the issuer with fixed text pieces from
                    // the string table.
                    CertificateInfoTextBox.Text = $"{X509Certificate.GetNameInfo(X509NameType.DnsName, false)}{StringTable.aap(-1196261966)}{StringTable.aap(-1196265817)}{X509Certificate.Issuer}{StringTable.aap(-1196265801)}";
                    isValid = true;
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    // Errors, including a wrong password, are shown inline with the exception
                    // message instead of in a dialog.
                    CertificateInfoTextBox.Text = StringTable.aap(-1196265905) + ex.Message + StringTable.aap(-1196265801);
                }
            }

            ViewCertificateButton.IsEnabled = isValid;
        }

        /// <summary>
        /// Password Changed
        /// </summary>
        private void PfxPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each password edit checks the PFX again, so the info text and the View button follow
            // the typed password.
            UpdateCertificateInfo();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            Title = "HTTP Binding";
            Width = 520;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Closed += Window_Closed;

            Grid grid = new Grid { Margin = new Thickness(10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            for (int i = 0; i < 14; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            Thickness margin = new Thickness(3);

            SchemeLabel = new Label { Content = "Scheme:" };
            AddToGrid(grid, SchemeLabel, 0, 0);
            SchemeComboBox = new ComboBox { Margin = margin };
            SchemeComboBox.SelectionChanged += SchemeComboBox_SelectionChanged;
            AddToGrid(grid, SchemeComboBox, 0, 1, 2);

            HostnameLabel = new Label { Content = "Hostname:" };
            AddToGrid(grid, HostnameLabel, 1, 0);
            HostnameTextBox = new TextBox { Margin = margin };
            AddToGrid(grid, HostnameTextBox, 1, 1, 2);

            MessageText = new TextBlock { Margin = margin, TextWrapping = TextWrapping.Wrap };
            AddToGrid(grid, MessageText, 2, 0, 3);

            PortLabel = new Label { Content = "Port:" };
            AddToGrid(grid, PortLabel, 3, 0);
            PortTextBox = new TextBox { Margin = margin };
            AddToGrid(grid, PortTextBox, 3, 1, 2);

            CertificateLabel = new Label { Content = "Certificate:" };
            AddToGrid(grid, CertificateLabel, 4, 0);
            CertificateComboBox = new ComboBox { Margin = margin };
            CertificateComboBox.SelectionChanged += CertificateComboBox_SelectionChanged;
            AddToGrid(grid, CertificateComboBox, 4, 1);
            RefreshCertificatesButton = new Button { Content = "Refresh", Margin = margin, Padding = new Thickness(8, 2, 8, 2) };
            RefreshCertificatesButton.Click += RefreshCertificatesButton_Click;
            AddToGrid(grid, RefreshCertificatesButton, 4, 2);

            DisableOcspStaplingCheckBox = new CheckBox { Content = "Disable OCSP stapling", Margin = margin };
            AddToGrid(grid, DisableOcspStaplingCheckBox, 5, 1, 2);
            DisableHttp2CheckBox = new CheckBox { Content = "Disable HTTP/2", Margin = margin };
            AddToGrid(grid, DisableHttp2CheckBox, 6, 1, 2);
            DisableQuicCheckBox = new CheckBox { Content = "Disable QUIC", Margin = margin };
            AddToGrid(grid, DisableQuicCheckBox, 7, 1, 2);
            DisableTlsLegacyCheckBox = new CheckBox { Content = "Disable legacy TLS", Margin = margin };
            AddToGrid(grid, DisableTlsLegacyCheckBox, 8, 1, 2);
            DisableTls12CheckBox = new CheckBox { Content = "Disable TLS 1.2", Margin = margin };
            AddToGrid(grid, DisableTls12CheckBox, 9, 1, 2);
            DisableTls13CheckBox = new CheckBox { Content = "Disable TLS 1.3", Margin = margin };
            AddToGrid(grid, DisableTls13CheckBox, 10, 1, 2);

            CertificateFileLabel = new Label { Content = "Certificate file:" };
            AddToGrid(grid, CertificateFileLabel, 11, 0);
            CertificateInfoTextBox = new TextBox { Margin = margin, IsReadOnly = true, TextWrapping = TextWrapping.Wrap, MinHeight = 40 };
            AddToGrid(grid, CertificateInfoTextBox, 11, 1);
            BrowseCertificateButton = new Button { Content = "Browse...", Margin = margin, Padding = new Thickness(8, 2, 8, 2), VerticalAlignment = VerticalAlignment.Top };
            BrowseCertificateButton.Click += BrowseCertificateButton_Click;
            AddToGrid(grid, BrowseCertificateButton, 11, 2);

            PfxPasswordLabel = new Label { Content = "Password:" };
            AddToGrid(grid, PfxPasswordLabel, 12, 0);
            PfxPasswordBox = new PasswordBox { Margin = margin };
            PfxPasswordBox.PasswordChanged += PfxPasswordBox_PasswordChanged;
            AddToGrid(grid, PfxPasswordBox, 12, 1);
            ViewCertificateButton = new Button { Content = "View...", Margin = margin, Padding = new Thickness(8, 2, 8, 2) };
            ViewCertificateButton.Click += ViewCertificateButton_Click;
            AddToGrid(grid, ViewCertificateButton, 12, 2);

            StackPanel buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 10, 0, 0)
            };
            OkButton = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = margin };
            OkButton.Click += OkButton_Click;
            buttonPanel.Children.Add(OkButton);
            CancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = margin };
            buttonPanel.Children.Add(CancelButton);
            AddToGrid(grid, buttonPanel, 13, 0, 3);

            Content = grid;
        }

        /// <summary>
        /// Places an element in the given row and column. columnSpan defaults to a single column,
        /// and callers pass 2 or 3 for wide controls.
        /// </summary>
        private static void AddToGrid(Grid grid, UIElement element, int row, int column, int columnSpan = 1)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            Grid.SetColumnSpan(element, columnSpan);
            grid.Children.Add(element);
        }
    }
}
