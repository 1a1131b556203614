/*
 * Plugs a separate, lazily built ASP.NET Core pipeline into the host's HTTP handling so that
 * requests under /api/signalr reach a SignalR hub, while every other request is passed on to the
 * host's next middleware. StartCore registers the handler with the host's request handler service,
 * and StopCore unregisters it. The first matching request builds a private service provider and
 * request delegate under a lock, and later requests reuse them. Each matching request then gets
 * its own service scope from that private provider. A flag on the plugin instance makes a second
 * start throw while one handler is running.
 */
using Codabix.Configuration;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Interface;
using Codabix.EntityModel.Modules;
using Codabix.HttpHandler;
using Codabix.IO;
using Codabix.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using System.Diagnostics;
using System.IO;
using System;
using Microsoft.AspNetCore.Http.Connections;
using Codabix.SignalRInterfacePlugin.Hubs;
using Codabix.Web.Middlewares;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication;
using Codabix.Web;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Authorization.Policy;
using System.Threading.Tasks;
using System.Linq;
using HttpResponse = Microsoft.AspNetCore.Http.HttpResponse;
using HttpRequest = Microsoft.AspNetCore.Http.HttpRequest;

namespace Codabix.SignalRInterfacePlugin
{
    [CodabixInterface("SignalR Interface")]
    [CodabixEntity(Name = "SignalR Interface")]
    [CodabixEntityIdentifier("{0CBBC9FA-F4BF-496B-99B2-348EC955AD99}")]
    internal partial class SignalRHandler : CodabixInterface<SignalRHandler.Channel>, ICodabixHttpMiddleware
    {
        /// <summary>
        /// Caps the size of a single message a client may send to NodesHub or UsersHub.
        /// </summary>
        private const int MaxReceiveMessageSize = 1024 * 1024 * 4; // 4MB

        /// <summary>
        /// Combined with "/signalr" both when mapping the hub and when Handle decides which
        /// requests enter the private pipeline, so the two uses must stay in step.
        /// </summary>
        private static readonly PathString BaseRoute = new PathString("/api");
        private readonly CodabixLogger logger;
        /// <summary>
        /// Serializes the one-time build of passRequestToControllers, application and
        /// serviceProvider so that concurrent first requests read one consistent result.
        /// </summary>
        private readonly object passRequestToControllersSyncRoot = new object();

        /// <summary>
        /// Null until the first /api/signalr request builds the pipeline in Handle; StopCore does
        /// not clear it.
        /// </summary>
        private RequestDelegate? passRequestToControllers;
        private IApplicationBuilder? application;
        private IServiceProvider? serviceProvider;

        private readonly CodabixModuleChannelCollection<Channel> channels;
        private readonly CodabixModuleControl control;
        private readonly CodabixModuleStatus status;

        public SignalRHandler() : base()
        {
            this.channels = new CodabixModuleChannelCollection<Channel>();
            this.control = new CodabixModuleControl();
            this.status = new CodabixModuleStatus();

            // Created here but only started in StartCore and disposed in StopCore.
            this.logger = new CodabixLogger(this.LogFilePath, true, true, true, false, true);
        }

        /// <summary>
        /// Builds a container of its own instead of using the host's, copying over only the web
        /// host environment, host environment and application lifetime. It then adds SignalR,
        /// routing, CORS and JWT authentication and wires the middleware chain. Handle uses the
        /// returned builder and provider and ignores the collection.
        /// </summary>
        private (IApplicationBuilder, IServiceCollection, IServiceProvider) ConfigureApplication(IServiceProvider externalServiceProvider)
        {
            var services = new ServiceCollection();

            var webHostEnvironment = externalServiceProvider.GetService<IWebHostEnvironment>()!;
            var hostEnvironment = externalServiceProvider.GetService<IHostEnvironment>()!;

            services.AddSingleton(webHostEnvironment);
            services.AddSingleton(hostEnvironment);

            // An empty configuration, registered so that services depending on IConfiguration can
            // still resolve.
            var configuration = new ConfigurationBuilder().Build();
            services.AddSingleton<IConfiguration>(sp => configuration);

            var diagnosticListener = new DiagnosticListener("BeltanixSignalRInterfacePlugin");
            services.AddSingleton(diagnosticListener);
            services.AddSingleton<DiagnosticSource>(diagnosticListener);
            services.AddTransient<IApplicationBuilderFactory, ApplicationBuilderFactory>();
            services.AddTransient<IHttpContextFactory, Microsoft.AspNetCore.Http.DefaultHttpContextFactory>();
            services.AddScoped<IMiddlewareFactory, MiddlewareFactory>();

            services.AddOptions();
            services.AddLogging();
            services.AddTransient<IServiceProviderFactory<IServiceCollection>, DefaultServiceProviderFactory>();

            // With detailed errors on, exception messages thrown inside hub methods are sent to
            // the calling client.
            services.AddSignalR(configure => { configure.EnableDetailedErrors = true; })
                .AddHubOptions<NodesHub>(options => { options.MaximumReceiveMessageSize = MaxReceiveMessageSize; })
                .AddHubOptions<UsersHub>(options => { options.MaximumReceiveMessageSize = MaxReceiveMessageSize; })
                .AddJsonProtocol(configure => { JsonHubProtocolConfigurator.Configure(configure); });

            // The host's lifetime instance is shared, so the private container sees the same
            // application start and stop events.
            object? propertyValue = externalServiceProvider.GetService(typeof(IHostApplicationLifetime));
            services.AddSingleton((IHostApplicationLifetime)propertyValue!);

            services.AddRouting();
            // Any origin and method, a fixed list of request headers, ContentRange and ETag
            // readable by scripts, and preflight answers that may be cached for 20 days.
            services.AddCors(options => options.AddDefaultPolicy(builder =>
                builder.AllowAnyMethod()
                        .AllowAnyOrigin()
                        .WithHeaders(HeaderNames.ContentType, HeaderNames.DNT, HeaderNames.UserAgent, HeaderNames.IfModifiedSince, HeaderNames.Origin, HeaderNames.CacheControl, HeaderNames.Range, HeaderNames.Authorization)
                        .WithExposedHeaders(HeaderNames.ContentRange, HeaderNames.ETag)
                        .SetPreflightMaxAge(TimeSpan.FromDays(20))));

            //https://stackoverflow.com/questions/41447483/signalr-headers-with-bearer-token-system-are-not-bearer-tokens
            services.AddAuthentication(x =>
                {
                    // Both authentication and challenges default to the scheme named by
                    // WebConstants.
                    x.DefaultAuthenticateScheme = WebConstants.AuthenticationSchemeName;
                    x.DefaultChallengeScheme = WebConstants.AuthenticationSchemeName;
                })
                .AddJwtBearer(options =>
                {
                    options.Events = new JwtBearerEvents()
                    {
                        OnMessageReceived = context =>
                        {
                            // Browser clients cannot set an Authorization header on WebSocket or
                            // server-sent-event connections, so SignalR sends the token as a query
                            // parameter. When that parameter is non-empty it becomes the token;
                            // otherwise the handler reads the Authorization header as usual.
                            var accessToken = context.Request.Query[WebConstants.AuthenticationAccessTokenName];
                            if (!String.IsNullOrEmpty(accessToken))
                            {
                                context.Token = accessToken;
                            }

                            return Task.CompletedTask;
                        }
                    };

                    // Token checks use the parameters held by Authentication, not settings of this
                    // plugin.
                    options.TokenValidationParameters = Authentication.TokenValidationParameters;
                });


            var serviceProvider = services.BuildServiceProvider();

            // Order matters: logging wraps everything, routing must select the endpoint before
            // CORS, authentication and authorization run, and endpoints execute last.
            var applicationBuilder = new ApplicationBuilder(serviceProvider);
            applicationBuilder.UseMiddleware<HttpLoggingMiddleware>(logger, this.PluginSettings.Diagnostics);
            applicationBuilder.UseRouting();
            applicationBuilder.UseCors();
            applicationBuilder.UseAuthentication();
            applicationBuilder.UseAuthorization();
            applicationBuilder.UseEndpoints(endpoints =>
            {
                // Serves the hub at /api/signalr, the same prefix that Handle tests for.
                endpoints.MapHub<NodesHub>(BaseRoute + "/signalr");
            });

            return (applicationBuilder, services, serviceProvider);
        }

        #region base
        /// <summary>
        /// Null when Settings is not a PluginSettings instance.
        /// </summary>
        public PluginSettings? PluginSettings => this.Settings as PluginSettings;

        [CodabixEntityTypeAttribute(typeof(PluginSettings))]
        [CodabixEntity(Name = "Settings", Description = "Provides the settings for this interface.", Order = 10)]
        public override CodabixModuleSettings Settings
        {
            get { return base.Settings; }
        }

        [CodabixEntity(
            Name = "Channels",
            DisplayName = "Channels",
            Description = "Contains the channels of this interface.",
            Exclude = true)]
        public override CodabixModuleChannelCollection<Channel> Channels => this.channels;

        [CodabixEntity(Description = "Provides plugin control mechanism.", Order = 20, Exclude = true)]
        public override CodabixModuleControl Control => this.control;

        [CodabixEntity(Description = "Provides information about the plugin status.", Order = 30, Exclude = true)]
        public override CodabixModuleStatus Status => this.status;

        private string LogFilePath
        {
            get
            {
                string filename = "SignalRServerInterface.txt";
                // The file goes under the project's Logs directory, with any invalid file-name
                // characters replaced by '_'.
                return Path.Combine(CodabixProjectSettings.InstanceProjectDirectory, "Logs", CodabixPath.ReplaceInvalidFileCharacters(filename, '_'));
            }
        }

        async Task ICodabixHttpMiddleware.Handle(ICodabixHttpContext beltanixHttpContext, Func<Task> next)
        {
            var httpContext = (HttpContext)beltanixHttpContext.Inner;

            // StartsWithSegments matches whole segments, so "/api/signalr" and
            // "/api/signalr/negotiate" enter the pipeline but "/api/signalrx" goes to next.
            if (httpContext.Request.Path.StartsWithSegments(BaseRoute + "/signalr"))
            {
                // Calling ConfigureApplication can be super expensive-ish, we need to avoid parallel invocations, for no good reason really,
                // other than not wanting to eat the cost of multiple invocations. Note this will only happen once per worker restart.
                // If there's contention it shouldn't really matter, just causes a bit of delay on the first requests.
                RequestDelegate localPassRequestToControllers;
                IServiceProvider globalServices;
                lock (this.passRequestToControllersSyncRoot)
                {
                    if (this.passRequestToControllers == null)
                    {
                        // The host's RequestServices from this first matching request supplies the
                        // environment and lifetime services copied into the private container.
                        var appBuilderTuple = this.ConfigureApplication(httpContext.RequestServices);

                        this.application = appBuilderTuple.Item1;
                        this.serviceProvider = appBuilderTuple.Item3;
                        this.passRequestToControllers = application.Build();
                    }

                    // Copied to locals inside the lock so the await below runs on a consistent
                    // pair without holding the lock, since C# does not allow await inside a lock
                    // block.
                    globalServices = this.serviceProvider!;
                    localPassRequestToControllers = passRequestToControllers;
                }

                // Scoped service needs to be resolved each time otherwise there will be a memory leak. IServiceScopeFactory is singleton, so is
                // always available in the global service provider (from the Service Collection).
                var serviceScopeFactory = globalServices.GetRequiredService<IServiceScopeFactory>();
                // The feature creates a scope from the private container, and swapping
                // RequestServices makes the hub and middleware resolve from it instead of from the
                // host.
                var scopedServiceProvider = new RequestServicesFeature(httpContext, serviceScopeFactory);
                httpContext.RequestServices = scopedServiceProvider.RequestServices;
                // next is not called for matching requests, so the private pipeline alone
                // completes the response.
                await localPassRequestToControllers(httpContext);
            }
            else
            {
                await next();
            }

            return;
        }
        #endregion

        protected override bool StartCore()
        {
            // Only one handler may run at a time across the plugin; StopCore clears this flag.
            if (Plugin.Instance.HandlerWasStarted)
            {
                throw new InvalidOperationException(
                    $"You are trying to start a HTTP connection that is already started. If you create a copy of a server connection your need to remember to disable it otherwise it will be started automatically.");
            }
            Plugin.Instance.HandlerWasStarted = true;

            this.logger.Start();

            // Settings are loaded while holding the binding service's read lock.
            using (this.Binding.Service.LockRead())
            {
                this.Settings.Load();
            }

            Plugin.Instance.ConnectionManager.Start();
            // Registration comes last, so Handle receives no requests before the logger is started
            // and the settings are loaded; only the first registered request handler service is
            // used.
            Plugin.Instance.Host.GetServices<ICodabixRequestHandlerService>().First().RegisterHttpMiddlerware(this);
            return true;
        }

        protected override bool StopCore()
        {
            // Runs in the reverse order of StartCore: unregistering first stops new requests
            // before the connection manager and logger shut down, and clearing the flag last
            // allows a later start.
            Plugin.Instance.Host.GetServices<ICodabixRequestHandlerService>().First().UnregisterHttpMiddleware(this);
            Plugin.Instance.ConnectionManager.Stop();            
            this.logger.Dispose();
            Plugin.Instance.HandlerWasStarted = false;
            return true;
        }
    }
}
