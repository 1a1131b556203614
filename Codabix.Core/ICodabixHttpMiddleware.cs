/*
 * Middleware step that handles a context and may await next for the rest.
 */
using Codabix.HttpHandler;
using System;
using System.Threading.Tasks;

namespace Codabix
{
    public interface ICodabixHttpMiddleware
    {
        public Task Handle(ICodabixHttpContext context, Func<Task> next);
    }
}
