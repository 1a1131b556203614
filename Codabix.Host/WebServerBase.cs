using System;
using System.Collections.Generic;
using Codabix;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Lorvirix;

/// <summary>
/// Abstract web server
/// </summary>
internal abstract partial class WebServerBase
{
	// ################################################################
	// # Fields
	// ################################################################
	#region Fields
	/// <summary>
	/// Bindings
	/// </summary>
	protected readonly IEnumerable<(CodabixHttpBinding, bool)> bindings;

	/// <summary>
	/// On configuration
	/// </summary>
	private readonly Action<IApplicationBuilder> _onConfiguration;

	/// <summary>
	/// Web host
	/// </summary>
	private IWebHost? _webHost = null;
	#endregion

	// ################################################################
	// # Constructor / Destructor
	// ################################################################
	#region Constructor
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="bindings">Bindings</param>
	/// <param name="onConfiguration">On configuration</param>
	public WebServerBase(IEnumerable<(CodabixHttpBinding, bool)> bindings, Action<IApplicationBuilder> onConfiguration)
	{
		Guard.DenyNull(bindings, nameof(bindings));
		Guard.DenyNull(onConfiguration, nameof(onConfiguration));

		this.bindings = bindings;
		_onConfiguration = onConfiguration;
	}
	#endregion

	// ################################################################
	// # Methods
	// ################################################################
	#region Methods
	/// <summary>
	/// Configure web host
	/// </summary>
	/// <param name="webHostBuilder">Web host builder</param>
	/// <param name="faults">Faults</param>
	protected abstract void ConfigureWebHost(WebHostBuilder webHostBuilder, List<(CodabixHttpBinding, Exception)> faults);
	#endregion
}
