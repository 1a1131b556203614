/*
 * Describes one HTTP or HTTPS listening endpoint for the web server. The constructor normalizes
 * and checks the hostname and the optional HTTP.sys certificate thumbprint, then stores every
 * setting in read-only fields. BindingURL turns hostname, port and scheme into a listener prefix.
 * Validate performs the checks that depend on the server mode, loading the Kestrel PFX certificate
 * and checking the port; construction alone checks neither the port nor whether a certificate is
 * present. ValidateHostname is shared with EnsureHost for hostname checks outside construction.
 */
namespace Codabix
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Text.RegularExpressions;
    using Lorvirix;
    using System.Runtime.InteropServices;

    public class CodabixHttpBinding
    {
        public CodabixHttpBinding(string hostname, int port, bool isHttps = false, CodabixHttpBindingType bindingType = CodabixHttpBindingType.Normal, ReadOnlyMemory<byte>? kestrelHttpsCertificatePfxBlob = default, string? kestrelHttpsCertificatePfxPassword = null, string? httpSysHttpsCertificateThumbprint = null, bool httpSysHttpsCertificateIsWebhostingStore = false, bool httpSysHttpsDisableHttp2 = false, bool httpSysHttpsDisableOcspStapling = false, bool httpSysHttpsDisableQuic = false, bool httpSysHttpsDisableTlsLegacy = false, bool httpSysHttpsDisableTls12 = false, bool httpSysHttpsDisableTls13 = false)
        {
            Guard.DenyNull(hostname, nameof(hostname));

            // IP literals skip the character check below, which would otherwise reject the colons
            // of an IPv6 address.
            if (IPAddress.TryParse(hostname, out var address))
            {
                // Wildcard addresses are refused; an empty hostname is the way to bind all
                // interfaces, which BindingURL turns into a placeholder.
                if (IPAddress.Any.Equals(address) || IPAddress.IPv6Any.Equals(address))
                {
                    throw new ArgumentException("use an empty string for hostname instead");
                }

                var hostnameIP = address.ToString();

                if (address.AddressFamily == AddressFamily.InterNetworkV6 && !hostnameIP.StartsWith("[", StringComparison.Ordinal))
                {
                    hostnameIP = "[" + hostnameIP + "]";
                }

                hostname = hostnameIP;
                this.hostnameIsIPAddress = true;
            }
            else
            {
                // A round trip through IdnMapping normalizes international names, e.g.
                // "BÜCHER.example" goes to "xn--bcher-kva.example" and back to "bücher.example";
                // an invalid name makes GetAscii throw.
                var idn = new IdnMapping();

                // The empty hostname is left out of the mapping because GetAscii throws on an
                // empty string; it stays empty to mean all interfaces.
                if (hostname.Length > 0)
                {
                    var asciiValue = idn.GetAscii(hostname);
                    hostname = idn.GetUnicode(asciiValue);
                }

                CodabixHttpBinding.ValidateHostname(hostname);
            }

            if (httpSysHttpsCertificateThumbprint is not null)
            {
                // Spaces are stripped first, so a thumbprint copied with separators still matches.
                // The result must then be 40 or 64 hex digits, the SHA-1 and SHA-256 lengths that
                // shaRegex enforces.
                httpSysHttpsCertificateThumbprint = httpSysHttpsCertificateThumbprint.Replace(" ", string.Empty);

                if (!CodabixHttpBinding.shaRegex.IsMatch(httpSysHttpsCertificateThumbprint))
                {
                    throw new ArgumentException("only SHA thumbprints are allowed (without whitespaces)");
                }
            }

            // The normalized hostname and thumbprint are stored, not the caller's originals.
            this.hostname = hostname;
            this.port = port;
            this.isHttps = isHttps;
            this.bindingType = bindingType;
            this.kestrelHttpsCertificatePfxBlob = kestrelHttpsCertificatePfxBlob;
            this.kestrelHttpsCertificatePfxPassword = kestrelHttpsCertificatePfxPassword;
            this.httpSysHttpsCertificateThumbprint = httpSysHttpsCertificateThumbprint;
            this.httpSysHttpsCertificateIsWebhostingStore = httpSysHttpsCertificateIsWebhostingStore;
            this.httpSysHttpsDisableHttp2 = httpSysHttpsDisableHttp2;
            this.httpSysHttpsDisableOcspStapling = httpSysHttpsDisableOcspStapling;
            this.httpSysHttpsDisableQuic = httpSysHttpsDisableQuic;
            this.httpSysHttpsDisableTlsLegacy = httpSysHttpsDisableTlsLegacy;
            this.httpSysHttpsDisableTls12 = httpSysHttpsDisableTls12;
            this.httpSysHttpsDisableTls13 = httpSysHttpsDisableTls13;
        }

        public const string CertStoreWebhosting = "WebHosting";
        public const string CertStoreMy = "My";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string hostname;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool hostnameIsIPAddress;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int port;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool isHttps;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixHttpBindingType bindingType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadOnlyMemory<byte>? kestrelHttpsCertificatePfxBlob;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? kestrelHttpsCertificatePfxPassword;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? httpSysHttpsCertificateThumbprint;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool httpSysHttpsCertificateIsWebhostingStore;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool httpSysHttpsDisableHttp2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool httpSysHttpsDisableOcspStapling;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool httpSysHttpsDisableQuic;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool httpSysHttpsDisableTlsLegacy;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool httpSysHttpsDisableTls12;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool httpSysHttpsDisableTls13;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Regex shaRegex = new Regex(@"^([0-9a-fA-F]{40}|[0-9a-fA-F]{64})$");

        public string Hostname => this.hostname;
        public bool HostnameIsIPAddress => this.hostnameIsIPAddress;
        public int Port => this.port;
        public bool IsHttps => this.isHttps;

        public CodabixHttpBindingType BindingType => this.bindingType;
        public ReadOnlyMemory<byte>? KestrelHttpsCertificatePfxBlob => this.kestrelHttpsCertificatePfxBlob;
        public string? KestrelHttpsCertificatePfxPassword => this.kestrelHttpsCertificatePfxPassword;
        public string? HttpSysHttpsCertificateThumbprint => this.httpSysHttpsCertificateThumbprint;
        public bool HttpSysHttpsCertificateIsWebhostingStore => this.httpSysHttpsCertificateIsWebhostingStore;
        public bool HttpSysHttpsDisableHttp2 => this.httpSysHttpsDisableHttp2;
        public bool HttpSysHttpsDisableOcspStapling => this.httpSysHttpsDisableOcspStapling;
        public bool HttpSysHttpsDisableQuic => this.httpSysHttpsDisableQuic;
        public bool HttpSysHttpsDisableTlsLegacy => this.httpSysHttpsDisableTlsLegacy;
        public bool HttpSysHttpsDisableTls12 => this.httpSysHttpsDisableTls12;
        public bool HttpSysHttpsDisableTls13 => this.httpSysHttpsDisableTls13;

        public string BindingURL
        {
            get
            {
                var hostnameOrPlaceholder = this.hostname.Length == 0 ? (this.isHttps ? "0.0.0.0" : "*") : this.hostname;
                var schemaSuffix = this.isHttps ? "s" : string.Empty;

                var url = $"http{schemaSuffix}://{hostnameOrPlaceholder}:{this.port.ToInvariantString()}/";

                return url;
            }
        }

        /// <summary>
        /// Checks a hostname given outside construction: IP literals pass unchanged and anything
        /// else goes through ValidateHostname; nothing is normalized or returned.
        /// </summary>
        internal static void EnsureHost(string hostname)
        {
            if (!IPAddress.TryParse(hostname, out _))
            {
                CodabixHttpBinding.ValidateHostname(hostname);
            }
        }

        /// <summary>
        /// Throws on the first character of the list, in list order, that appears anywhere in the
        /// hostname; the colon in the list is why IP literals must be detected before calling it.
        /// </summary>
        internal static void ValidateHostname(string hostname)
        {
            var invalidHostnameChars = @"@/°^!\""§$%&/()=?+*~#',;:_¡<>";

            for (var i = 0; i < invalidHostnameChars.Length; i++)
            {
                var c = invalidHostnameChars[i];

                if (hostname.Contains(c))
                {
                    throw new ArgumentException($"hostname cannot contain character '{c}'");
                }
            }
        }

        public void Validate(CodabixWebServerMode webServerMode)
        {
            // HTTPS needs at least one certificate source, either an HTTP.sys thumbprint or a
            // non-empty Kestrel PFX blob; a present but empty blob counts as missing.
            if (this.isHttps && this.httpSysHttpsCertificateThumbprint is null && this.kestrelHttpsCertificatePfxBlob is not { Length: > 0 })
            {
                throw new ArgumentException("certificate is not set");
            }

            if (webServerMode == CodabixWebServerMode.Kestrel && this.isHttps)
            {
                if (this.KestrelHttpsCertificatePfxBlob is { } test)
                {
                    try
                    {
                        // The PFX is loaded with EphemeralKeySet so its private key is held in
                        // memory rather than written to a key store, and it is disposed once
                        // checked.
                        using var cert = new X509Certificate2(this.KestrelHttpsCertificatePfxBlob!.Value.Span, this.kestrelHttpsCertificatePfxPassword, X509KeyStorageFlags.EphemeralKeySet);

                        if (!cert.HasPrivateKey)
                        {
                            throw new InvalidOperationException("kestrel certificate has no private key");
                        }
                    }
                    catch (Exception ex) when (ex.CanCatch())
                    {
                        // Any catchable failure, including the missing-private-key check above,
                        // surfaces as ArgumentException carrying the original as inner exception.
                        throw new ArgumentException("failed to parse kestrel pfx blob: " + ex.Message, ex);
                    }
                }
            }

            // The port must be 1 to 65535; it is checked last, so certificate problems are
            // reported first.
            if (this.port is <= 0 or > IPEndPoint.MaxPort)
            {
                throw new InvalidOperationException($"invalid port {this.port}");
            }
        }
    }
}
