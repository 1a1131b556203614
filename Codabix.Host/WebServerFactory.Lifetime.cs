using System;
using System.Collections.Generic;
using Codabix;

internal sealed partial class WebServerFactory
{
	// ################################################################
	// # Methods
	// ################################################################
	#region Methods
	/// <summary>
	/// Starts the web server.
	/// </summary>
	/// <returns>The bindings that could not be used, with the reason.</returns>
	public List<(CodabixHttpBinding, Exception Exception)> Go() => _webServer.Start();

	/// <summary>
	/// Stops the web server.
	/// </summary>
	public void Dispose() => _webServer.Stop();
	#endregion
}
