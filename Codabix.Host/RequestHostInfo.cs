using Microsoft.AspNetCore.Http;

/// <summary>
/// The server host and port a request was addressed to
/// </summary>
internal static class RequestHostInfo
{
	/// <summary>
	/// The host of the request's Host header, else the local address the request came in on
	/// </summary>
	public static string GetServerHost(HttpContext context)
		=> context.Request.Host.HasValue ? context.Request.Host.Host : context.Connection.LocalIpAddress?.ToString() ?? string.Empty;

	/// <summary>
	/// The port of the request's Host header, else the local port the request came in on
	/// </summary>
	public static int GetServerPort(HttpContext context)
		=> context.Request.Host.Port ?? context.Connection.LocalPort;
}
