/*
 * Picks the web server implementation for a mode and builds it with the given bindings and
 * configuration callback. Kestrel is accepted on any platform, while HTTP.sys needs Windows.
 */
using System;
using System.Collections.Generic;
using Codabix;
using Microsoft.AspNetCore.Builder;
using Lorvirix;

/// <summary>
/// Web server factory
/// </summary>
internal sealed partial class WebServerFactory
{
	// ################################################################
	// # Fields
	// ################################################################
	#region Fields
	/// <summary>
	/// Web server
	/// </summary>
	private readonly WebServerBase _webServer;
	#endregion

	// ################################################################
	// # Constructor / Destructor
	// ################################################################
	#region Constructor
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="mode">Mode</param>
	/// <param name="bindings">Bindings</param>
	/// <param name="onConfiguration">On configuration</param>
	public WebServerFactory(CodabixWebServerMode mode, IEnumerable<(CodabixHttpBinding, bool)> bindings, Action<IApplicationBuilder> onConfiguration)
	{
		// onConfiguration gets no check here. The lambda wrapper passed to the base constructor is
		// never null, so a null callback would show up only when it is invoked.
		Guard.DenyNull(bindings, "bindings");

		switch (mode)
		{
			case CodabixWebServerMode.KestrelHttpServer:
				_webServer = new KestrelWebServer(bindings, it => onConfiguration(it));

				break;

			case CodabixWebServerMode.HttpSysServer:
				// This runtime check also matches HttpSysWebServer's Windows-only platform
				// attribute.
				if (OperatingSystem.IsWindows() == false)
					throw new PlatformNotSupportedException();

				_webServer = new HttpSysWebServer(bindings, it => onConfiguration(it));

				break;

			default:
				// Any mode value other than these two cases is rejected.
				throw new ArgumentException();
		}
	}
	#endregion
}
