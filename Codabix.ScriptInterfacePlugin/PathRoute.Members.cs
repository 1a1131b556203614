using System;
using System.Threading.Tasks;
using Codabix;
using Codabix.HttpHandler;
using Codabix.Web;
using Jurassic;
using Jurassic.Library;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

// The HTTP route of a script's handler: the engine asks it at /api/listener/<name> and /api/manager/<name>.
internal sealed partial class PathRoute
{
    /// <summary>A registered route and the service it was registered with.</summary>
    internal sealed class RouteDescriptor
    {
        public PathRoute Route;

        public ICodabixRequestHandlerService Service;
    }

    /// <summary>The JWT bearer authentication of the REST interface (the engine's signing key), run on a request's HttpContext.</summary>
    private static (RequestDelegate, IServiceProvider) ConfigureMiddleware()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(Authentication.Configure);
        IServiceProvider provider = services.BuildServiceProvider();
        var application = new ApplicationBuilder(provider);
        application.UseAuthentication();
        return (application.Build(), provider);
    }

    Task ICodabixHttpRoute.RouteAsync(ICodabixHttpRouteContext context) => RouteAsync(context).AsTask();

    /// <summary>Calls the handler with the request context; a promise it returns ends the request when it settles.</summary>
    private static object InvokeRequestHandler(ScriptRuntime host, FunctionInstance handler, FunctionInstance function, object[] arguments)
    {
        var job = (HttpContextHost.ScriptContext)arguments[0];
        object result;
        try
        {
            result = handler.Call(host.GetSession().GetEngine().Global, job);
        }
        catch (Exception ex)
        {
            job.Complete(ex);
            throw;
        }
        if (result is PromiseInstance promise)
        {
            ScriptEngine engine = host.GetSession().GetEngine();
            ObjectInstance prototype = engine.Function.InstancePrototype;
            promise.CallMemberFunction("then",
                new DelegateFunction(prototype, null, string.Empty, 1, (thisObject, values) => { job.Complete(null); return Undefined.Value; }),
                new DelegateFunction(prototype, null, string.Empty, 1, (thisObject, values) =>
                {
                    object reason = values.Length > 0 ? values[0] : Undefined.Value;
                    job.Complete(new Exception(reason is ObjectInstance error ? TypeConverter.ToString(error["message"]) : TypeConverter.ToString(reason)));
                    return Undefined.Value;
                }));
        }
        else
        {
            job.Complete(null);
        }
        return result;
    }
}
