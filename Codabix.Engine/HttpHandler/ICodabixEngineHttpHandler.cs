/*
 * Engine HTTP contracts: a request context with a settable, nullable renderer, an asynchronous
 * renderer that receives that context, and a handler returning ValueTask.
 */
using Codabix.HttpHandler;
using System.Threading.Tasks;

namespace Codabix.Engine.HttpHandler
{
  public interface ICodabixEngineHttpContext : ICodabixHttpContext<ICodabixHttpRequest, ICodabixHttpResponse>
  {
    ICodabixEngineHttpRenderer? Renderer
    {
      get;
      set;
    }
  }

  public interface ICodabixEngineHttpRenderer
  {
    Task RenderAsync(ICodabixEngineHttpContext context);
  }

  public interface ICodabixEngineHttpHandler
  {
    ValueTask HandleRequestAsync(ICodabixEngineHttpContext context);
  }
}
