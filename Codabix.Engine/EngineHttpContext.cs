/*
 * Wraps an existing HTTP context and forwards the request, response, cancellation token, abort and
 * WebSocket handling straight to it, adding only a renderer slot the wrapped context lacks.
 * Nothing is cached, so each read reflects the wrapped context's current state.
 */
using System.Net.Mime;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Codabix.HttpHandler;
using Codabix.Engine.HttpHandler;

internal sealed class EngineHttpContext : ICodabixEngineHttpContext, Codabix.HttpHandler.ICodabixHttpContext, Codabix.HttpHandler.ICodabixHttpContext<ICodabixHttpRequest, ICodabixHttpResponse>
{
    private readonly Codabix.HttpHandler.ICodabixHttpContext
    inner;
    /// <summary>
    /// Starts as null and is never filled here, so consumers must set Renderer before reading it.
    /// </summary>
    private
    ICodabixEngineHttpRenderer
    renderer;
    public
    EngineHttpContext(Codabix.HttpHandler.ICodabixHttpContext context)
    {
        inner = context;
    }
    public
    ICodabixEngineHttpRenderer Renderer
    {
        get
        {
            return
               renderer;
        }
        set
        {
            renderer
                = value;
        }
    }
    /// <summary>
    /// Returns the wrapped context's own Inner, not the wrapped context itself, so callers reach
    /// one level further down.
    /// </summary>
    public object Inner => inner
            .Inner;
    public bool IsWebSocketRequest
    {
        get
        {
            return inner
                   .IsWebSocketRequest;
        }
    }

    public ICodabixHttpRequest Request => inner
            .Request;

    public CancellationToken RequestAborted
    {
        get
        {
            return inner
                   .RequestAborted;
        }
    }

    public ICodabixHttpResponse Response => inner
            .Response;

    public void Abort()
    {
        inner
            .Abort();
    }

    public Task<WebSocket> AcceptWebSocketAsync(string
        subProtocol)
    {
        return inner
            .AcceptWebSocketAsync(
            subProtocol);
    }
}
