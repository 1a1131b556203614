using Codabix.HttpHandler;
using Codabix.Utils;
using Microsoft.AspNetCore.Http;
using System.Collections.Specialized;
using System.IO;
using System.Net;

/// <summary>
/// HTTP request
/// </summary>
internal sealed class HttpRequestAdapter : ICodabixHttpRequest
{
	#region Fields
	/// <summary>
	/// Context
	/// </summary>
	private readonly HttpContext _context;

	/// <summary>
	/// Headers
	/// </summary>
	private NameValueCollection? _headers;

	/// <summary>
	/// Query string
	/// </summary>
	private NameValueCollection? _queryString;
	#endregion

	#region Constructor
	/// <summary>
	/// HTTP request
	/// </summary>
	/// <param name="context">Context</param>
	public HttpRequestAdapter(HttpContext context)
	{
		_context = context;
	}
	#endregion

	// ################################################################
	// # Properties
	// ################################################################
	#region Properties
	/// <summary>
	/// Path
	/// </summary>
	public string Path => _context.Request.Path.ToString();

	/// <summary>
	/// Content type
	/// </summary>
	public string? ContentType => _context.Request.ContentType;

	/// <summary>
	/// Headers
	/// </summary>
	public NameValueCollection Headers
	{
		get
		{
			// Built on first access and then cached, so later changes to the request headers are
			// not seen.
			if (_headers == null)
			{
				var headers = new NameValueCollection();

				foreach (var header in _context.Request.Headers)
				{
					// A header with several values becomes repeated entries under one key, so
					// GetValues returns each one.
					foreach (var value in header.Value)
					{
						headers.Add(header.Key, value);
					}
				}

				_headers = headers;
			}

			return _headers;
		}
	}

	/// <summary>
	/// Body
	/// </summary>
	public Stream? Body => _context.Request.Body;

	/// <summary>
	/// HTTP method
	/// </summary>
	public string HttpMethod => _context.Request.Method;

	/// <summary>
	/// Is HTTPS?
	/// </summary>
	public bool IsHttps => _context.Request.IsHttps;

	/// <summary>
	/// Query string
	/// </summary>
	public NameValueCollection QueryString
	{
		get
		{
			if (_queryString == null)
			{
				// QueryString.Value keeps its leading '?'. A missing query string becomes empty.
				var queryString = _context.Request.QueryString.HasValue == true ? _context.Request.QueryString.Value : string.Empty;
				// Everything up to the first '?' is dropped, so "?a=1&b=2" parses as "a=1&b=2".
				var queryStringParameterIndex = queryString.IndexOf('?');

				if (queryStringParameterIndex >= 0)
					queryString = queryString[(queryStringParameterIndex + 1)..];

				// Parsen und an Query-String anhängen
				var dict = new NameValueCollection();

				// A key with several values gets one entry per value, in the order they are
				// yielded.
				foreach (var part in HtmlFormParameters.Parse(queryString))
					foreach (var str in part.Value)
						dict.Add(part.Key, str);

				// Cached like the headers, so this parse runs once per adapter.
				_queryString = dict;
			}

			return _queryString;
		}
	}

	/// <summary>
	/// Query string raw
	/// </summary>
	public string QueryStringRaw => _context.Request.QueryString.Value;

	/// <summary>
	/// Remote address
	/// </summary>
	public IPAddress? RemoteAddress => _context.Connection.RemoteIpAddress;

	/// <summary>
	/// Server host
	/// </summary>
	public string ServerHost => RequestHostInfo.GetServerHost(_context);

	/// <summary>
	/// Server port
	/// </summary>
	public int ServerPort => RequestHostInfo.GetServerPort(_context);
	#endregion
}
