/*
 * Serves HTTP requests whose route path equals a fixed id by handing them to a script callback.
 * The static constructor builds one authentication middleware and service provider, and every
 * route shares them. RouteAsync first resolves a user, or returns 403, depending on the binding
 * type. It then takes the table lock, an access level and the host sync root, in that order, and
 * schedules a job on the script event loop. The script callback receives that job and its id.
 * After leaving all locks, the method awaits the job's promise until the script completes it.
 */
using Codabix;
using Codabix.HttpHandler;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

internal sealed partial class PathRoute : ICodabixHttpRoute {
    /// <summary>
    /// Supplies the IServiceScopeFactory that AuthenticateAsync uses to build per-request services
    /// for the auth middleware.
    /// </summary>
    private static readonly System.IServiceProvider injectedHttpContextServiceProvider;
    private static readonly RequestDelegate authMiddleware;

    /// <summary>
    /// Runs once per process, so every PathRoute reuses a single middleware pipeline instead of
    /// configuring its own.
    /// </summary>
    static PathRoute() {
        (var authRequestDelegate, var authServiceProvider) = ConfigureMiddleware();
        injectedHttpContextServiceProvider = authServiceProvider;
        authMiddleware = authRequestDelegate;
    }

    private readonly ScriptRuntime host;
    private readonly string id;
    private readonly CodabixScriptProxyProxyRouteScriptBindingType bindingType;
    private readonly EventSubscription onRequestScript;

    public PathRoute(ScriptRuntime host, string id, Jurassic.Library.FunctionInstance onRequestScript, CodabixScriptProxyProxyRouteScriptBindingType bindingType, Action suspendedScriptCallback) {
        this.host = host;
        this.id = id;
        this.bindingType = bindingType;
        // The script function is wrapped in a holder that routes calls through
        // InvokeRequestHandler, and suspendedScriptCallback is passed along to it.
        this.onRequestScript = EventSubscription.CreateScriptHolder(host, onRequestScript, (function, arguments) => InvokeRequestHandler(host, onRequestScript, function, arguments), suspendedScriptCallback, false);
    }

    public bool CanRoute(ICodabixHttpRouteContext context) {
        // Matching is an exact ordinal string comparison, so a route with id "a" does not match
        // "a/b".
        return context.Request.RoutePath == this.id;
    }

    /// <summary>
    /// Temporarily points the context's RequestServices at a scope from the auth provider, so the
    /// middleware resolves its own services rather than the host's.
    /// </summary>
    private static async ValueTask AuthenticateAsync(HttpContext context) {
        var scopeFactory = injectedHttpContextServiceProvider.GetRequiredService<IServiceScopeFactory>();
        var requestServicesFeature = new RequestServicesFeature(context, scopeFactory);
        var originalServices = context.RequestServices;
        context.RequestServices = requestServicesFeature.RequestServices;

        try {
            await authMiddleware(context);
        }
        finally {
            // Restores the caller's services even when the middleware throws, so later code sees
            // the original RequestServices.
            context.RequestServices = originalServices;
        }
    }

    public async ValueTask RouteAsync(ICodabixHttpRouteContext context) {
        var httpContext = (HttpContext)context.Inner;

        var userService = this.host.GetHostServices().GetCoreServices().GetUserService();
        ICodabixUser? user = null;
        bool skipAuth = false;
        // With binding type None, no authentication runs, user stays null and skipAuth stays
        // false.
        if (this.bindingType != CodabixScriptProxyProxyRouteScriptBindingType.None) {
            await AuthenticateAsync(httpContext);

            if (httpContext.User.Identity!.IsAuthenticated) {
                // A principal holding the role named by this StringLookup entry bypasses user
                // resolution entirely.
                if (httpContext.User.IsInRole(StringLookup.Get(2120453925))) {
                    skipAuth = true;
                }
                else {
                    // The identity name must be a numeric user id, for example "42" becomes 42; a
                    // non-numeric name makes long.Parse throw.
                    var userId = long.Parse(httpContext.User.Identity.Name!, System.Globalization.CultureInfo.InvariantCulture);
                    user = userService.GetUsers(false, null, userId, null).Item1.FirstOrDefault();
                }
            }

            if (skipAuth is false) {
                if (user == null) {
                    // Only RequireAuthentication rejects a request without a resolved user; other
                    // non-None bindings fall through to a default user.
                    if (this.bindingType is CodabixScriptProxyProxyRouteScriptBindingType.RequireAuthentication) {
                        context.Response.StatusCode = HttpStatusCode.Forbidden;
                        return;
                    }

                    // First throws if this query returns no users, rather than leaving user null.
                    user = userService.GetUsers(true, null, null, null).Item1.First();
                }
            }
        }

        Task? waitTask = null;
        // The table lock, the access level and the sync root are nested in a fixed order, so the
        // script sees a consistent node state while the job is scheduled and invoked.
        using (var lck = await this.onRequestScript.GetRuntime().GetHostServices().GetCoreServices().LockTableAsync()) {
            using (lck.EnterAccessLevel(default(CodabixNodeLockAccessLevel))) {
                lock (this.onRequestScript.GetRuntime().GetHostServices().GetSyncRoot()) {
                    // When scripting is unavailable, the method answers 404 and leaves waitTask
                    // null, so it returns without waiting.
                    if (!this.onRequestScript.IsScriptingAvailable()) {
                        context.Response.StatusCode = HttpStatusCode.NotFound;
                    }
                    else {
                        // RunContinuationsAsynchronously keeps the awaiting continuation of
                        // RouteAsync from running inline on whichever thread completes the
                        // promise.
                        var promise = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                        waitTask = promise.Task;

                        var job = new HttpContextHost.ScriptContext(this.host, promise, context, (this.bindingType, user, skipAuth));
                        var id = this.host.GetScriptHost().GetEventLoop().ScheduleSync(job);

                        // The script receives the job together with its event-loop id and is
                        // expected to complete the promise.
                        this.onRequestScript.Invoke(new object[] { job, id });
                    }
                }
            }
        }

        // The await sits outside the lock statement, because C# forbids await inside lock, and so
        // the locks are released before the script finishes responding.
        if (waitTask is not null) {
            await waitTask;
        }
    }
}
