using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Codabix;
using Microsoft.AspNetCore.Builder;

/// <summary>
/// Kestrel web server
/// </summary>
internal sealed partial class KestrelWebServer : WebServerBase
{
	// ################################################################
	// # Fields
	// ################################################################
	#region Fields
	/// <summary>
	/// Certificates
	/// </summary>
	private readonly List<X509Certificate2> _certificates = new List<X509Certificate2>();
	#endregion

	#region Constructor
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="bindings">Bindings</param>
	/// <param name="onConfiguration">On configuration routine</param>
	public KestrelWebServer(IEnumerable<(CodabixHttpBinding, bool)> bindings, Action<IApplicationBuilder> onConfiguration)
		: base(bindings, onConfiguration)
	{
	}
	#endregion
}
