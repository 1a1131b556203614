/*
 * Signature for an asynchronous HTTP request handler taking a Codabix context.
 */
using System.Threading.Tasks;

namespace Codabix;

public delegate ValueTask CodabixHttpRequestHandler(HttpHandler.ICodabixHttpContext context);
