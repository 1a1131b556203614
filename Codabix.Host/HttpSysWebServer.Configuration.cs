using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Codabix;
using Microsoft.AspNetCore.Hosting;
using Lorvirix;

internal sealed partial class HttpSysWebServer
{
	// ################################################################
	// # Methods
	// ################################################################
	#region Methods
	/// <summary>
	/// Configure web host: HTTP.sys gets one URL prefix per binding; for an HTTPS binding the binding's certificate
	/// (by thumbprint, from the LocalMachine "My" or "WebHosting" store) is bound to its port with its TLS switches.
	/// A binding that cannot be used is a fault if it is not required.
	/// </summary>
	/// <param name="webHostBuilder">Web host builder</param>
	/// <param name="faults">Faults</param>
	protected override void ConfigureWebHost(WebHostBuilder webHostBuilder, List<(CodabixHttpBinding, Exception)> faults)
	{
		var selectedBindings = new List<CodabixHttpBinding>();
		_selectedBindings = selectedBindings;

		foreach (var (binding, required) in bindings)
		{
			try
			{
				binding.Validate(CodabixWebServerMode.WindowsHttpSys);

				if (binding.IsHttps)
					HttpSysSslBinding.Set(binding, _applicationId);

				selectedBindings.Add(binding);
			}
			catch (Exception ex) when (ex.CanCatch() && !required)
			{
				faults.Add((binding, ex));
			}
		}

		if (selectedBindings.Count == 0)
			throw new InvalidOperationException("None of the HTTP bindings can be used" + (faults.Count > 0 ? ": " + faults[0].Item2.Message : "."), faults.Count > 0 ? faults[0].Item2 : null);

		webHostBuilder.UseHttpSys(options =>
		{
			foreach (var binding in selectedBindings)
				options.UrlPrefixes.Add(GetUrlPrefix(binding));
		});
	}

	/// <summary>
	/// The URL prefix of a binding: "+" (strong wildcard) for an empty host name, "*" (weak wildcard) for a wildcard binding,
	/// "localhost" for a loopback binding, else the host name.
	/// </summary>
	private static string GetUrlPrefix(CodabixHttpBinding binding)
	{
		var host = binding.BindingType switch
		{
			CodabixHttpBindingType.Loopback => "localhost",
			CodabixHttpBindingType.HttpWildcard => "*",
			_ when binding.Hostname.Length == 0 => "+",
			_ => binding.Hostname,
		};

		return $"{(binding.IsHttps ? "https" : "http")}://{host}:{binding.Port.ToInvariantString()}/";
	}

	/// <summary>
	/// Removes the certificate bindings once the server has stopped.
	/// </summary>
	protected override void OnStopped()
	{
		if (_selectedBindings == null)
			return;

		foreach (var binding in _selectedBindings)
		{
			if (binding.IsHttps)
				HttpSysSslBinding.Delete(binding);
		}

		_selectedBindings = null;
	}
	#endregion
}
