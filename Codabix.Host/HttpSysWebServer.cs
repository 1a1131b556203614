using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Codabix;
using Microsoft.AspNetCore.Builder;

/// <summary>
/// Http sys web server
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed partial class HttpSysWebServer : WebServerBase
{
	// ################################################################
	// # Fields
	// ################################################################
	#region Fields
	/// <summary>
	/// Application id
	/// </summary>
	private static readonly Guid _applicationId = Guid.Parse(StringLookup.GetString(1584819902));

	/// <summary>
	/// Selected bindings
	/// </summary>
	private IEnumerable<CodabixHttpBinding>? _selectedBindings;
	#endregion

	#region Constructor
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="bindings">Bindings</param>
	/// <param name="onConfiguration">On configuration routine</param>
	public HttpSysWebServer(IEnumerable<(CodabixHttpBinding, bool)> bindings, Action<IApplicationBuilder> onConfiguration)
		: base(bindings, onConfiguration)
	{
	}
	#endregion
}
