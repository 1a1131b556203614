/*
 * Delegate type for an asynchronous handler that takes a route context and returns a Task.
 */
using System.Threading.Tasks;

namespace Codabix.HttpHandler
{
    public delegate Task CodabixHttpRouteAsyncDelegate(ICodabixHttpRouteContext context);
}
