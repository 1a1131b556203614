using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Codabix.HttpHandler;
using Microsoft.AspNetCore.Http;

/// <summary>
/// Web handler context
/// </summary>
internal sealed class HttpContextAdapter : ICodabixHttpContext, ICodabixHttpContext<ICodabixHttpRequest, ICodabixHttpResponse>
{
	#region Fields
	/// <summary>
	/// Context
	/// </summary>
	private readonly HttpContext _context;

	/// <summary>
	/// Request
	/// </summary>
	private readonly ICodabixHttpRequest _request;

	/// <summary>
	/// Response
	/// </summary>
	private readonly ICodabixHttpResponse _response;
	#endregion

	#region Constructor
	public HttpContextAdapter(HttpContext context)
	{
		_context = context;
		_request = new HttpRequestAdapter(context);
		_response = new HttpResponseAdapter(context);
	}
	#endregion

	// ################################################################
	// # Properties
	// ################################################################
	#region Properties
	/// <summary>
	/// Access the native HTTP context
	/// </summary>
	public object Inner => _context;

	/// <summary>
	/// The native HTTP context
	/// </summary>
	public HttpContext HttpContext => _context;

	/// <summary>
	/// Is web socket request?
	/// </summary>
	public bool IsWebSocketRequest => _context.WebSockets.IsWebSocketRequest;

	/// <summary>
	/// Request
	/// </summary>
	public ICodabixHttpRequest Request => _request;

	/// <summary>
	/// Request aborted
	/// </summary>
	public CancellationToken RequestAborted => _context.RequestAborted;

	/// <summary>
	/// Response
	/// </summary>
	public ICodabixHttpResponse Response => _response;
	#endregion

	#region Methods
	public void Abort() => _context.Abort();

	public Task<WebSocket> AcceptWebSocketAsync(string? subProtocol) => _context.WebSockets.AcceptWebSocketAsync(subProtocol);
	#endregion
}
