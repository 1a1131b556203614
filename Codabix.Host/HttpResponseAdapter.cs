/*
 * Passes ASP.NET Core response members through to the ICodabixHttpResponse interface, reading and
 * writing the wrapped HttpContext.Response directly with no local state.
 */
using Codabix.HttpHandler;
using Microsoft.AspNetCore.Http;
using System.IO;
using System.Net;

/// <summary>
/// CODABIX HTTP response
/// </summary>
internal sealed class HttpResponseAdapter : ICodabixHttpResponse
{
	#region Fields
	/// <summary>
	/// Context
	/// </summary>
	private readonly HttpContext _context;
	#endregion

	#region Constructor
	public HttpResponseAdapter(HttpContext context)
	{
		_context = context;
	}
	#endregion

	#region Properties
	public long? ContentLength
	{
		get => _context.Response.ContentLength;
		set => _context.Response.ContentLength = value;
	}

	public string? ContentType
	{
		get => _context.Response.ContentType;
		set => _context.Response.ContentType = value;
	}

	public Stream? Body => _context.Response.Body;

	public bool HasStarted => this._context.Response.HasStarted;

	public HttpStatusCode StatusCode
	{
		// The raw int is cast, so codes outside the enum still round-trip, for example 299.
		get => (HttpStatusCode)_context.Response.StatusCode;
		set => _context.Response.StatusCode = (int)value;
	}
	#endregion

	#region Methods
	/// <summary>
	/// Append adds to any existing values for the key rather than replacing them.
	/// </summary>
	public void AppendHeader(string key, string value)
		=> _context.Response.Headers.Append(key, value);

	/// <summary>
	/// The permanent flag chooses ASP.NET Core's 301 over 302.
	/// </summary>
	public void Redirect(string location, bool permanant)
		=> _context.Response.Redirect(location, permanant);
	#endregion
}
