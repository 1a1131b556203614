using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Codabix;
using Microsoft.AspNetCore.Hosting;
using Lorvirix;

internal sealed partial class KestrelWebServer
{
	// ################################################################
	// # Methods
	// ################################################################
	#region Methods
	/// <summary>
	/// Configure web host: Kestrel listens on the addresses of each binding (HTTPS with the binding's PFX certificate).
	/// A binding that cannot be used (invalid, bad certificate, address in use) is a fault if it is not required.
	/// </summary>
	/// <param name="webHostBuilder">Web host builder</param>
	/// <param name="faults">Faults</param>
	protected override void ConfigureWebHost(WebHostBuilder webHostBuilder, List<(CodabixHttpBinding, Exception)> faults)
	{
		var endPoints = new List<(IPEndPoint EndPoint, X509Certificate2? Certificate)>();

		foreach (var (binding, required) in bindings)
		{
			try
			{
				binding.Validate(CodabixWebServerMode.Kestrel);

				X509Certificate2? certificate = null;
				if (binding.IsHttps)
				{
					certificate = X509CertificateLoader.LoadPkcs12(binding.KestrelHttpsCertificatePfxBlob!.Value.Span, binding.KestrelHttpsCertificatePfxPassword);
					_certificates.Add(certificate);
				}

				var bindingEndPoints = new List<(IPEndPoint, X509Certificate2?)>();
				foreach (var address in GetAddresses(binding))
				{
					var endPoint = new IPEndPoint(address, binding.Port);
					if (endPoints.Exists(it => it.EndPoint.Equals(endPoint)))
						continue;

					// Kestrel fails as a whole if one address is in use: find out before.
					using (var socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
					{
						if (address.Equals(IPAddress.IPv6Any))
							socket.DualMode = true;
						socket.Bind(endPoint);
					}

					bindingEndPoints.Add((endPoint, certificate));
				}

				endPoints.AddRange(bindingEndPoints);
			}
			catch (Exception ex) when (ex.CanCatch() && !required)
			{
				faults.Add((binding, ex));
			}
		}

		// Without any end point Kestrel would listen on its own default address.
		if (endPoints.Count == 0)
			throw new InvalidOperationException("None of the HTTP bindings can be used" + (faults.Count > 0 ? ": " + faults[0].Item2.Message : "."), faults.Count > 0 ? faults[0].Item2 : null);

		webHostBuilder.UseKestrel(options =>
		{
			foreach (var (endPoint, certificate) in endPoints)
			{
				options.Listen(endPoint, listenOptions =>
				{
					if (certificate != null)
						listenOptions.UseHttps(certificate);
				});
			}
		});
	}

	/// <summary>
	/// The addresses of a binding: the loopback addresses for a loopback binding or "localhost", the binding's IP address,
	/// else (empty host name, wildcard, host name) all addresses; Kestrel does not filter by host name.
	/// </summary>
	private static IPAddress[] GetAddresses(CodabixHttpBinding binding)
	{
		if (binding.BindingType == CodabixHttpBindingType.Loopback || string.Equals(binding.Hostname, "localhost", StringComparison.OrdinalIgnoreCase))
			return Socket.OSSupportsIPv6 ? new[] { IPAddress.Loopback, IPAddress.IPv6Loopback } : new[] { IPAddress.Loopback };

		if (binding.HostnameIsIPAddress)
			return new[] { IPAddress.Parse(binding.Hostname.Trim('[', ']')) };

		return new[] { Socket.OSSupportsIPv6 ? IPAddress.IPv6Any : IPAddress.Any };
	}

	/// <summary>
	/// Disposes of the certificates once the server has stopped.
	/// </summary>
	protected override void OnStopped()
	{
		foreach (var certificate in _certificates)
			certificate.Dispose();

		_certificates.Clear();
	}
	#endregion
}
