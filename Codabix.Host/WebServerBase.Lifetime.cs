using System;
using System.Collections.Generic;
using Codabix;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;

internal abstract partial class WebServerBase
{
	// ################################################################
	// # Methods
	// ################################################################
	#region Methods
	/// <summary>
	/// Builds and starts the web host: the server binds as <see cref="ConfigureWebHost"/> sets it up, the application
	/// pipeline comes from the on configuration routine.
	/// </summary>
	/// <returns>The bindings that could not be used (only bindings that are not required; a required one throws).</returns>
	public List<(CodabixHttpBinding, Exception)> Start()
	{
		if (_webHost != null)
			throw new InvalidOperationException();

		var faults = new List<(CodabixHttpBinding, Exception)>();
		var webHostBuilder = new WebHostBuilder();
		IWebHost webHost;
		try
		{
			ConfigureWebHost(webHostBuilder, faults);
			webHostBuilder.Configure(app => _onConfiguration(app));

			webHost = webHostBuilder.Build();
		}
		catch
		{
			OnStopped();
			throw;
		}
		try
		{
			webHost.Start();
		}
		catch
		{
			webHost.Dispose();
			OnStopped();
			throw;
		}

		_webHost = webHost;
		return faults;
	}

	/// <summary>
	/// Stops and disposes of the web host.
	/// </summary>
	public void Stop()
	{
		var webHost = _webHost;
		if (webHost == null)
			return;

		_webHost = null;
		try
		{
			webHost.StopAsync().GetAwaiter().GetResult();
		}
		finally
		{
			webHost.Dispose();
			OnStopped();
		}
	}

	/// <summary>
	/// Releases what <see cref="ConfigureWebHost"/> set up, once the web host has stopped (or failed to start).
	/// </summary>
	protected virtual void OnStopped()
	{
	}
	#endregion
}
