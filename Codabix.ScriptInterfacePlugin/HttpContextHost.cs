using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Codabix;
using Codabix.HttpHandler;
using Jurassic;
using Jurassic.Library;

/// <summary>How a script's HTTP handler authenticates its requests (the JWT of the REST interface).</summary>
internal enum CodabixScriptProxyProxyRouteScriptBindingType
{
    /// <summary>No authentication: every request reaches the handler.</summary>
    None = 0,

    /// <summary>Only authenticated users reach the handler (others get 403).</summary>
    RequireAuthentication = 1,

    /// <summary>Authenticated users are passed on; other requests run as the anonymous user.</summary>
    OptionalAuthentication = 2,
}

/// <summary>
/// The script's HTTP handlers (io.net.http): the routes registered by io.net.registerHandler(name, handler[, authentication])
/// under /api/listener/name and /api/manager/name, and the binding types (io.net.http.None, RequireAuthentication,
/// OptionalAuthentication).
/// </summary>
internal sealed class HttpContextHost : ObjectInstance
{
    private readonly ScriptRuntime runtime;

    private readonly Dictionary<string, PathRoute.RouteDescriptor> routes = new();

    public HttpContextHost(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetObjectPrototype())
    {
        this.runtime = runtime;
        foreach (CodabixScriptProxyProxyRouteScriptBindingType type in Enum.GetValues<CodabixScriptProxyProxyRouteScriptBindingType>())
        {
            DefineProperty(type.ToString(), new PropertyDescriptor((int)type, PropertyAttributes.Enumerable), true);
        }
    }

    public void Register(string name, FunctionInstance handler, CodabixScriptProxyProxyRouteScriptBindingType bindingType)
    {
        if (routes.ContainsKey(name))
        {
            throw new JavaScriptException(ErrorType.Error, "A handler named '" + name + "' is already registered.");
        }
        ICodabixRequestHandlerService service = runtime.GetSession().GetServiceHost().GetRequestHandlerService();
        var descriptor = new PathRoute.RouteDescriptor { Service = service };
        descriptor.Route = new PathRoute(runtime, name, handler, bindingType, () => Unregister(name));
        routes.Add(name, descriptor);
        service.RegisterHttpRoute(descriptor.Route, CodabixHttpRouteType.Script);
    }

    public bool Unregister(string name)
    {
        if (!routes.Remove(name, out var descriptor))
        {
            return false;
        }
        descriptor.Service.UnregisterHttpRoute(descriptor.Route, CodabixHttpRouteType.Script);
        return true;
    }

    /// <summary>
    /// A request as the handler sees it (its first argument): method, path, query, headers, readBodyAsync(); the response
    /// (statusCode, contentType, setHeader(name, value), write(text)) is sent when the handler (or the promise it returns) ends.
    /// </summary>
    internal sealed class ScriptContext : ObjectInstance
    {
        private readonly TaskCompletionSource completion;

        private readonly ICodabixHttpRouteContext context;

        private readonly StringBuilder body = new();

        private readonly List<(string, string)> headers = new();

        private int statusCode = 200;

        private string contentType = "text/plain; charset=utf-8";

        private bool completed;

        public ScriptContext(ScriptRuntime runtime, TaskCompletionSource completion, ICodabixHttpRouteContext context, (CodabixScriptProxyProxyRouteScriptBindingType, ICodabixUser, bool) authentication)
            : base(runtime.GetEngineObject().GetObjectPrototype())
        {
            this.completion = completion;
            this.context = context;
            ScriptEngine engine = runtime.GetSession().GetEngine();
            ICodabixHttpRouteRequest request = context.Request;
            DefineProperty("method", new PropertyDescriptor(request.HttpMethod, PropertyAttributes.Enumerable), true);
            DefineProperty("path", new PropertyDescriptor(request.RoutePath, PropertyAttributes.Enumerable), true);
            ObjectInstance query = engine.Object.Construct();
            foreach (string key in request.QueryString.AllKeys)
            {
                if (key != null)
                {
                    query[key] = request.QueryString[key];
                }
            }
            DefineProperty("query", new PropertyDescriptor(query, PropertyAttributes.Enumerable), true);
            ObjectInstance requestHeaders = engine.Object.Construct();
            foreach (string key in request.Headers.AllKeys)
            {
                if (key != null)
                {
                    requestHeaders[key.ToLowerInvariant()] = request.Headers[key];
                }
            }
            DefineProperty("headers", new PropertyDescriptor(requestHeaders, PropertyAttributes.Enumerable), true);
            DefineProperty("user", new PropertyDescriptor((object)authentication.Item2?.LoginName ?? Null.Value, PropertyAttributes.Enumerable), true);
            runtime.DefineMember(this, "readBodyAsync", (thisObject, arguments) => runtime.CreatePromise(async () =>
            {
                using var reader = new StreamReader(request.Body, Encoding.UTF8, true, 4096, true);
                return await reader.ReadToEndAsync();
            }), 0);
            runtime.DefineAccessor(this, "statusCode", thisObject => (double)statusCode, (thisObject, value) => statusCode = TypeConverter.ToInt32(value), true);
            runtime.DefineAccessor(this, "contentType", thisObject => contentType, (thisObject, value) => contentType = TypeConverter.ToString(value), true);
            runtime.DefineMember(this, "setHeader", (thisObject, arguments) =>
            {
                headers.Add((TypeConverter.ToString(arguments[0]), TypeConverter.ToString(arguments.Length > 1 ? arguments[1] : string.Empty)));
                return Undefined.Value;
            }, 2);
            runtime.DefineMember(this, "write", (thisObject, arguments) =>
            {
                body.Append(arguments.Length > 0 ? TypeConverter.ToString(arguments[0]) : string.Empty);
                return Undefined.Value;
            }, 1);
        }

        /// <summary>Sends the response; the request ends when it has been written.</summary>
        public void Complete(Exception error)
        {
            if (completed)
            {
                return;
            }
            completed = true;
            if (error != null)
            {
                statusCode = 500;
                contentType = "text/plain; charset=utf-8";
                body.Clear().Append(error.Message);
            }
            _ = WriteAsync();
        }

        private async Task WriteAsync()
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
                context.Response.StatusCode = (HttpStatusCode)statusCode;
                foreach ((string name, string value) in headers)
                {
                    context.Response.AppendHeader(name, value);
                }
                context.Response.ContentType = contentType;
                context.Response.ContentLength = bytes.Length;
                await context.Response.Body.WriteAsync(bytes);
                completion.TrySetResult();
            }
            catch (Exception ex)
            {
                completion.TrySetException(ex);
            }
        }
    }
}
