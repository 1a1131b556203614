/*
 * A REST interface module that, while started, registers itself as HTTP middleware with the host's
 * request handler service. Requests whose path the route check accepts run through a separate
 * ASP.NET Core pipeline with its own service container; all other requests go on to the host's
 * next middleware. The pipeline and container are built on the first matching request, under a
 * lock, and then reused. StartCore and StopCore switch a shared flag on the plugin so that only
 * one handler instance runs at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Codabix.Configuration;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Interface;
using Codabix.HttpHandler;
using Codabix.IO;
using Codabix.Logging;
using Codabix.Threading;
using Codabix.Web;
using Codabix.Web.ModelBinders;
using Hellang.Middleware.ProblemDetails;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Net.Http.Headers;

namespace Codabix.RestInterfacePlugin
{
    /// <summary>
    /// Interface handler for REST interface
    /// </summary>
    [CodabixEntity(Name = "REST Interface")]
    [CodabixEntityIdentifier("{D7B58330-F09B-4E6C-A5FE-5F8900148085}")]
    [CodabixInterface("REST Interface")]
    internal partial class RestHandler : CodabixInterface<Channel>, ICodabixHttpMiddleware
    {
        /// <summary>
        /// Created in the constructor, started in StartCore and disposed in StopCore.
        /// </summary>
        private readonly CodabixLogger logger;
        /// <summary>
        /// Null until the first matching request builds the pipeline; read and written only under
        /// passRequestToControllersSyncRoot.
        /// </summary>
        private RequestDelegate passRequestToControllers;
        private IApplicationBuilder application;
        /// <summary>
        /// The plugin's own container, from which every matching request gets a fresh service
        /// scope.
        /// </summary>
        private IServiceProvider serviceProvider;
        private readonly object passRequestToControllersSyncRoot = new object();

        /// <summary>
        /// The base route of the REST interface
        /// </summary>
        static readonly PathString BaseRoute = "/api";

        /// <summary>
        /// The config for the ASP.NET Core API host
        /// </summary>
        (IApplicationBuilder, IServiceCollection, IServiceProvider) ConfigureApplication(IServiceProvider externalServiceProvider)
        {
            // The plugin builds its own container rather than using the host's; only the two
            // environment services are taken from the host's provider.
            var services = new ServiceCollection();
            var hostEnvironment = externalServiceProvider.GetService<IWebHostEnvironment>();
            var hostingEnvironment = externalServiceProvider.GetService<IHostEnvironment>();
            services.AddSingleton(hostEnvironment);
            services.AddSingleton(hostingEnvironment);

            // The builder has no sources, so controllers see a configuration with no keys.
            var builder = new ConfigurationBuilder();
            var configuration = builder.Build();
            services.AddSingleton<IConfiguration>(_ => configuration);

            // Registered as both its own type and DiagnosticSource, so both resolve to the same
            // listener instance.
            var listener = new DiagnosticListener("Microsoft.AspNetCore");
            services.AddSingleton(listener);
            services.AddSingleton<DiagnosticSource>(listener);

            // These factories are registered by hand because no host builder runs here to add
            // them.
            services.AddTransient<IApplicationBuilderFactory, ApplicationBuilderFactory>();
            services.AddTransient<IHttpContextFactory, DefaultHttpContextFactory>();
            services.AddScoped<IMiddlewareFactory, MiddlewareFactory>();

            services.AddOptions();
            services.AddLogging();
            services.AddTransient<IServiceProviderFactory<IServiceCollection>, DefaultServiceProviderFactory>();

            services
                .AddControllers(options =>
                {
                    options.Conventions.Add(new ControllerRouteConvention());
                    options.Conventions.Add(new CommaSeparatedQueryStringConvention());
                    options.EnableEndpointRouting = false;
                    // the node classes' validation is their attributes ([Required], [RequiredIf...]): an unset PathType/ValueType is no error
                    options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
                    // Inserted at index 0 so the Codabix binder provider is asked first; MVC uses
                    // the first provider that returns a binder.
                    options.ModelBinderProviders.Insert(0, new CodabixWebModelBinderProvider());
                })
                .AddJsonOptions(options => JsonOptionConfigurator.Configure(options))
                .ConfigureApplicationPartManager(m =>
                {
                    m.FeatureProviders.Add(new ControllerFeatureProvider());
                });

            services
                .AddAuthentication(x =>
                {
                    // Requests are authenticated and challenged with JWT bearer tokens that are
                    // checked against Authentication.TokenValidationParameters.
                    x.DefaultAuthenticateScheme = "Bearer";
                    x.DefaultChallengeScheme = "Bearer";
                })
                .AddJwtBearer(x =>
                {
                    // Lets token metadata be fetched over plain HTTP; SaveToken keeps the received
                    // token in the authentication properties.
                    x.RequireHttpsMetadata = false;
                    x.SaveToken = true;
                    x.TokenValidationParameters = Authentication.TokenValidationParameters;
                });

            services.AddProblemDetails(options =>
                {
                    // A FormatException thrown further down the pipeline becomes a
                    // FormatProblemDetails response instead of a generic error.
                    options.Map<FormatException>(ex => new FormatProblemDetails(ex));
                });

            services.AddRouting();
            services.AddOpenApiDocument(OpenApiDocumentConfigurator.Configure);
            services.AddCors(options =>
            {
                // Allows any origin and method, but only the listed request headers; browser
                // scripts may read Content-Range and ETag, and preflight results may be cached for
                // up to 20 days.
                options.AddDefaultPolicy(builder =>
                {
                    builder.AllowAnyMethod()
                        .AllowAnyOrigin()
                        .WithHeaders(HeaderNames.ContentType,
                                HeaderNames.DNT,
                                HeaderNames.UserAgent,
                                HeaderNames.IfModifiedSince,
                                HeaderNames.Origin,
                                HeaderNames.CacheControl,
                                HeaderNames.Range,
                                HeaderNames.Authorization
                            )
                        .WithExposedHeaders(HeaderNames.ContentRange, HeaderNames.ETag)
                        .SetPreflightMaxAge(TimeSpan.FromDays(20));
                });
            });

            services.AddTransient<IActionContextAccessor, ActionContextAccessor>();

            var serviceProvider = services.BuildServiceProvider();
            
            var application = new ApplicationBuilder(serviceProvider);

            // Added first so it wraps every later middleware and can turn their exceptions into
            // problem responses.
            application.UseProblemDetails();

            // Logs requests according to the plugin's diagnostics settings.
            application.UseMiddleware<Codabix.Web.Middlewares.HttpLoggingMiddleware>(this.logger, this.PluginSettings.Diagnostics);
            // The document is served at /api/openapi.json, and the Swagger UI at /api/docs loads
            // it from that same path.
            application.UseOpenApi(configure =>
            {
                configure.Path = BaseRoute + "/openapi.json";
            });

            application.UseSwaggerUi(configure =>
            {
                configure.Path = BaseRoute + "/docs";
                configure.DocumentPath = BaseRoute + "/openapi.json";
            });

            // Routing must come before CORS, authentication, authorization and endpoints, because
            // they act on the endpoint that routing selects.
            application.UseRouting();
            application.UseCors();

            application.UseAuthentication();
            application.UseAuthorization();

            application.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });

            // Terminal delegate: a request that no controller matched ends here without writing
            // anything and never goes back to the host's next middleware.
            application.Run(async context =>
            {
                await Task.FromResult(0);
            });

            return (application, services, serviceProvider);
        }

        /// <summary>
        /// Provides the settings for this handler
        /// </summary>
        public PluginSettings PluginSettings => base.Settings as PluginSettings;

        /// <summary>
        /// Gets the settings of the handler
        /// </summary>
        [CodabixEntity(Name = "Settings", Description = "Provides the settings for this interface.", Order = 10)]
        [CodabixEntityType(typeof(PluginSettings))]
        public override CodabixModuleSettings Settings => base.Settings;

        /// <summary>
        /// Provides the channels of the handler
        /// </summary>
        [CodabixEntity(Name = "Channels", DisplayName = "Channels", Description = "Contains the channels of this interface.", Exclude = true)]
        public override CodabixModuleChannelCollection<Channel> Channels { get; } = new CodabixModuleChannelCollection<Channel>();

        /// <summary>
        /// Provides the control mechanism of the handler
        /// </summary>
        [CodabixEntity(Description = "Provides plugin control mechanism.", Order = 20, Exclude = true)]
        public override CodabixModuleControl Control { get; } = new CodabixModuleControl();

        /// <summary>
        /// Provides the status of the handler
        /// </summary>
        [CodabixEntity(Description = "Provides information about the plugin status.", Order = 30, Exclude = true)]
        public override CodabixModuleStatus Status { get; } = new CodabixModuleStatus();

        /// <summary>
        /// Constructor
        /// </summary>
        public RestHandler()
        {
            // The log path is computed once, here, so the file name and project directory in use
            // at construction time apply.
            this.logger = new CodabixLogger(LogFilePath, true, true, true, false, true);
        }

        /// <summary>
        /// The log file path for this plugin
        /// </summary>
        string LogFilePath
        {
            get
            {
                var fileName = "RestInterface.log";
                // Gives <project directory>/Logs/RestInterface.log; any invalid file-name
                // characters would be replaced with '_'.
                return Path.Combine(CodabixProjectSettings.InstanceProjectDirectory, "Logs", CodabixPath.ReplaceInvalidFileCharacters(fileName, '_'));
            }
        }

        /// <summary>
        /// The handle method of the http middleware
        /// </summary>
        async Task ICodabixHttpMiddleware.Handle(ICodabixHttpContext codabixHttpContext, Func<Task> next)
        {
            // The cast requires the host's context to wrap an ASP.NET Core HttpContext.
            var context = (HttpContext)codabixHttpContext.Inner;
            if (IsOwnRoute(context.Request.Path))
            {
                RequestDelegate passRequestToControllers;
                IServiceProvider serviceProvider;
                // The lock ensures only one request builds the pipeline, while concurrent first
                // requests wait for it. Copying both fields into locals inside the lock gives the
                // rest of the method a matching pipeline and provider.
                lock (this.passRequestToControllersSyncRoot)
                {
                    if (this.passRequestToControllers == null)
                    {
                        (application, _, serviceProvider) = this.ConfigureApplication(context.RequestServices);
                        this.serviceProvider = serviceProvider;
                        this.passRequestToControllers = application.Build();
                    }
                    serviceProvider = this.serviceProvider;
                    passRequestToControllers = this.passRequestToControllers;
                }

                var serviceScopeFactory = serviceProvider.GetRequiredService<IServiceScopeFactory>();
                // The request's services are swapped to a scope from the plugin's container, so
                // controllers resolve their dependencies there and not from the host.
                var requestServicesFeature = new RequestServicesFeature(context, serviceScopeFactory);
                context.RequestServices = requestServicesFeature.RequestServices;

                // The host's middleware waits until the plugin pipeline has finished the request.
                await CodabixTaskFactory.WrapTaskExecution(() => passRequestToControllers(context));
            }
            else
            {
                // Paths outside the REST routes go to the host unchanged.
                await next.Invoke();
            }
        }

        /// <summary>
        /// Event raised when the module is starting
        /// </summary>
        /// <returns>True if success, otherwise false</returns>
        protected override bool StartCore()
        {
            // The flag lives on the plugin singleton, so starting a second handler throws while
            // the first one runs.
            if (Plugin.Instance.HandlerWasStarted)
            {
                throw new InvalidOperationException("Multiple instances of this handler are not supported!");
            }

            Plugin.Instance.HandlerWasStarted = true;
            this.logger.Start();

            // Settings are loaded while holding the binding service's read lock.
            using (this.Binding.Service.LockRead())
            {
                this.Settings.Load();
            }

            // Registered only after the settings are loaded; First throws if the host provides no
            // request handler service.
            Plugin.Instance.Host.GetServices<ICodabixRequestHandlerService>().First().RegisterHttpMiddlerware(this);
            return true;
        }

        /// <summary>
        /// Event raised when the module is stopping
        /// </summary>
        protected override bool StopCore()
        {
            // Unregistering first stops new requests from reaching this handler before its logger
            // is disposed. The built pipeline is not cleared, so a restart reuses it.
            Plugin.Instance.Host.GetServices<ICodabixRequestHandlerService>().First().UnregisterHttpMiddleware(this);
            this.logger.Dispose();
            // Clearing the flag lets a handler start again.
            Plugin.Instance.HandlerWasStarted = false;
            return true;
        }
    }
}
