using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Codabix;
using Lorvirix;

/// <summary>
/// Binds the certificate of an HTTPS binding to its port in HTTP.sys (what "netsh http add sslcert" does), with the
/// binding's TLS switches: by IP address and port for an empty host name or an IP address, else by host name and port (SNI).
/// </summary>
[SupportedOSPlatform("windows")]
internal static unsafe class HttpSysSslBinding
{
	// ################################################################
	// # Methods
	// ################################################################
	#region Methods
	/// <summary>
	/// Sets (or replaces) the certificate binding of an HTTPS binding.
	/// </summary>
	public static void Set(CodabixHttpBinding binding, Guid applicationId) => Configure(binding, true, applicationId);

	/// <summary>
	/// Removes the certificate binding of an HTTPS binding; failures are ignored.
	/// </summary>
	public static void Delete(CodabixHttpBinding binding)
	{
		try
		{
			Configure(binding, false, Guid.Empty);
		}
		catch (Exception ex) when (ex.CanCatch())
		{
		}
	}

	private static void Configure(CodabixHttpBinding binding, bool set, Guid applicationId)
	{
		var hash = set ? Convert.FromHexString(binding.HttpSysHttpsCertificateThumbprint!) : Array.Empty<byte>();
		var storeName = binding.HttpSysHttpsCertificateIsWebhostingStore ? CodabixHttpBinding.CertStoreWebhosting : CodabixHttpBinding.CertStoreMy;
		var flags = (binding.HttpSysHttpsDisableHttp2 ? FlagDisableHttp2 : 0)
			| (binding.HttpSysHttpsDisableQuic ? FlagDisableQuic : 0)
			| (binding.HttpSysHttpsDisableTls13 ? FlagDisableTls13 : 0)
			| (binding.HttpSysHttpsDisableOcspStapling ? FlagDisableOcspStapling : 0)
			| (binding.HttpSysHttpsDisableTlsLegacy ? FlagDisableLegacyTls : 0)
			| (binding.HttpSysHttpsDisableTls12 ? FlagDisableTls12 : 0);

		var useSni = binding.Hostname.Length > 0 && !binding.HostnameIsIPAddress;
		var address = binding.HostnameIsIPAddress ? IPAddress.Parse(binding.Hostname.Trim('[', ']')) : IPAddress.Any;
		var socketAddress = new IPEndPoint(address, binding.Port).Serialize().Buffer.ToArray();

		Check(HttpInitialize(new HttpApiVersion { Major = 1, Minor = 0 }, HttpInitializeConfig, IntPtr.Zero));
		try
		{
			fixed (byte* hashPointer = hash)
			fixed (byte* addressPointer = socketAddress)
			fixed (char* storeNamePointer = storeName)
			fixed (char* hostPointer = binding.Hostname)
			{
				var param = new SslParam
				{
					SslHashLength = hash.Length,
					SslHash = (IntPtr)hashPointer,
					AppId = applicationId,
					SslCertStoreName = (IntPtr)storeNamePointer,
					DefaultFlags = flags,
				};

				if (useSni)
				{
					var config = new SslSniSet { Host = (IntPtr)hostPointer, ParamDesc = param };
					new ReadOnlySpan<byte>(addressPointer, socketAddress.Length).CopyTo(new Span<byte>(config.IpPort, 128));
					Apply(ConfigSslSniCertInfo, &config, sizeof(SslSniSet), set);
				}
				else
				{
					var config = new SslSet { IpPort = (IntPtr)addressPointer, ParamDesc = param };
					Apply(ConfigSslCertInfo, &config, sizeof(SslSet), set);
				}
			}
		}
		finally
		{
			HttpTerminate(HttpInitializeConfig, IntPtr.Zero);
		}
	}

	private static void Apply(int configId, void* config, int length, bool set)
	{
		if (!set)
		{
			Check(HttpDeleteServiceConfiguration(IntPtr.Zero, configId, (IntPtr)config, length, IntPtr.Zero));
			return;
		}

		var result = HttpSetServiceConfiguration(IntPtr.Zero, configId, (IntPtr)config, length, IntPtr.Zero);
		if (result == ErrorAlreadyExists)
		{
			Check(HttpDeleteServiceConfiguration(IntPtr.Zero, configId, (IntPtr)config, length, IntPtr.Zero));
			result = HttpSetServiceConfiguration(IntPtr.Zero, configId, (IntPtr)config, length, IntPtr.Zero);
		}

		Check(result);
	}

	private static void Check(uint result)
	{
		if (result != 0)
			throw new Win32Exception((int)result);
	}
	#endregion

	#region Native
	private const uint HttpInitializeConfig = 2;
	private const int ConfigSslCertInfo = 1;
	private const int ConfigSslSniCertInfo = 5;
	private const uint ErrorAlreadyExists = 183;

	private const int FlagDisableHttp2 = 0x10;
	private const int FlagDisableQuic = 0x20;
	private const int FlagDisableTls13 = 0x40;
	private const int FlagDisableOcspStapling = 0x80;
	private const int FlagDisableLegacyTls = 0x400;
	private const int FlagDisableTls12 = 0x1000;

	[StructLayout(LayoutKind.Sequential)]
	private struct HttpApiVersion
	{
		public ushort Major;
		public ushort Minor;
	}

	/// <summary>HTTP_SERVICE_CONFIG_SSL_PARAM</summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct SslParam
	{
		public int SslHashLength;
		public IntPtr SslHash;
		public Guid AppId;
		public IntPtr SslCertStoreName;
		public int DefaultCertCheckMode;
		public int DefaultRevocationFreshnessTime;
		public int DefaultRevocationUrlRetrievalTimeout;
		public IntPtr DefaultSslCtlIdentifier;
		public IntPtr DefaultSslCtlStoreName;
		public int DefaultFlags;
	}

	/// <summary>HTTP_SERVICE_CONFIG_SSL_SET</summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct SslSet
	{
		public IntPtr IpPort;
		public SslParam ParamDesc;
	}

	/// <summary>HTTP_SERVICE_CONFIG_SSL_SNI_SET (the key is a SOCKADDR_STORAGE and the host name)</summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct SslSniSet
	{
		public fixed byte IpPort[128];
		public IntPtr Host;
		public SslParam ParamDesc;
	}

	[DllImport("httpapi.dll")]
	private static extern uint HttpInitialize(HttpApiVersion version, uint flags, IntPtr reserved);

	[DllImport("httpapi.dll")]
	private static extern uint HttpTerminate(uint flags, IntPtr reserved);

	[DllImport("httpapi.dll")]
	private static extern uint HttpSetServiceConfiguration(IntPtr serviceHandle, int configId, IntPtr configInformation, int configInformationLength, IntPtr overlapped);

	[DllImport("httpapi.dll")]
	private static extern uint HttpDeleteServiceConfiguration(IntPtr serviceHandle, int configId, IntPtr configInformation, int configInformationLength, IntPtr overlapped);
	#endregion
}
