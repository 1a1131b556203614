/*
 * Hosts the engine behind an ASP.NET Core web server and coordinates the two lifecycles so that
 * HTTP requests never reach an engine that is not ready. StartWebServer builds a pipeline of error
 * logging, then the engine's request handler, then static file serving; the engine handler passes
 * a request on to the static file middleware through its next delegate. StartEngine and StopEngine
 * share a RequestGate with the request middleware under _sync: requests that arrive during startup
 * wait on a semaphore, and a stop waits until the last in-flight request has finished. Static
 * helpers build default bindings and self-signed certificates, and restore a backup before the
 * database is initialized and upgraded.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Codabix.BackupAndRestore;
using Codabix.Configuration;
using Codabix.Engine;
using Codabix.Engine.Backup;
using Codabix.Host.Web.Middleware.StaticFiles;
using Codabix.HttpHandler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Codabix.Host.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace Codabix.Host.Host;

public class CodabixHost
{
    private const string WebServerLogPrefix = "Web server";

    private static readonly object _staticSyncRoot = new object();
    private readonly object _sync = new object();
    /// <summary>
    /// Non-null from StartWebServer until StopWebServer; a second start while it is set throws.
    /// </summary>
    private WebServerFactory _webServer;
    /// <summary>
    /// Gate of the current engine run, set at the beginning of StartEngine and cleared by
    /// StopEngine or by a failed start; while it is null, requests get 503.
    /// </summary>
    private RequestGate _engineState;

    /// <summary>
    /// Written by engine status callbacks and read by requests without taking _sync, hence
    /// volatile; it is null when no start or stop is running.
    /// </summary>
    private volatile string _engineProgressStatus;

    private static readonly List<string> _serverFilesRootDirectoryRelativeOrAbsoluteInFileSystem = new List<string>
    {
        CodabixConstants.WebFilesDirectoryName,
        CodabixConstants.SmsDataDirectoryName
    };

    /// <summary>
    /// Created once on first use under _staticSyncRoot and shared by every host instance in the
    /// process.
    /// </summary>
    private static EmbeddedFileResolver _embeddedFileResolver;

    static CodabixHost()
    {
        // Make sure that the engine's static constructor has run.
        RuntimeHelpers.RunClassConstructor(typeof(CodabixEngine).TypeHandle);
    }

    /// <summary>
    /// Served by the middleware before the request gate, so clients can poll it while the engine is
    /// still starting or stopping.
    /// </summary>
    public const string EngineProgressStatusUrlPath = "/GetEngineProgressStatus";

    /// <summary>
    /// A null port yields an empty list; e.g. port 8181 with no wildcard gives one hostname-empty
    /// binding flagged true, while a wildcard request gives both bindings on Windows but only the
    /// wildcard one, flagged false, elsewhere.
    /// </summary>
    public static List<(CodabixHttpBinding, bool)> GetDefaultHttpServerBindings(int? httpPort, bool addWildcardBinding = false)
    {
        var result = new List<(CodabixHttpBinding, bool)>();

        if (httpPort.HasValue)
        {
            if (!addWildcardBinding || OperatingSystem.IsWindows())
            {
                var webSiteHttpBinding = new CodabixHttpBinding(string.Empty, httpPort.Value, default, CodabixHttpBindingType.HttpHostnameEmpty);
                result.Add((webSiteHttpBinding, true));
            }
            if (addWildcardBinding)
            {
                var webSiteHttpBindingWildCard = new CodabixHttpBinding(string.Empty, httpPort.Value, default, CodabixHttpBindingType.HttpWildcard);
                result.Add((webSiteHttpBindingWildCard, false));
            }
        }

        return result;
    }

    public static string GetLocalHostUrl(int httpPort)
    {
        var port = string.Empty;
        if (httpPort != 80)
        {
            port = ":" + httpPort.ToInvariantString();
        }
        return $"http://{IPAddress.Loopback}{port}/";
    }

    public static X509Certificate2 GenerateSelfSignedSslCertificate()
    {
        var dnsName = Dns.GetHostName();
        IPAddress[] ipAddresses;
        // Host addresses are only added as subject alternative names on Windows; elsewhere the
        // certificate names the lowercased host name only.
        if (OperatingSystem.IsWindows())
        {
            ipAddresses = Dns.GetHostAddresses(dnsName);
        }
        else
        {
            ipAddresses = Array.Empty<IPAddress>();
        }
        return GenerateSelfSignedSslCertificate(new[] { dnsName.ToLowerInvariant() }, ipAddresses);
    }

    public static X509Certificate2 GenerateSelfSignedSslCertificate(IEnumerable<string> dnsNames,
        IEnumerable<IPAddress> ipAddresses)
    {
        // The ECDSA P-256 key is disposed when this method returns; the certificate returned by
        // CreateSelfSigned carries its own copy of the private key.
        using var ecdsaKeyPair = ECDsa.Create(ECCurve.NamedCurves.nistP256);

        var req = new CertificateRequest("cn=Codabix", ecdsaKeyPair, HashAlgorithmName.SHA256);
        // Marks the certificate as an end entity rather than a certificate authority, with the
        // extension flagged critical.
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            new OidCollection
            {
                new("1.3.6.1.5.5.7.3.1"),   // TLS Server Authentication
                new("1.3.6.1.5.5.7.3.2")    // TLS Client Authentication
            },
            critical: true));

        // Each DNS name and IP address becomes a subject alternative name, which TLS clients match
        // against the host they connected to.
        var sanBuilder = new SubjectAlternativeNameBuilder();
        foreach (var san in dnsNames)
        {
            sanBuilder.AddDnsName(san);
        }

        foreach (var address in ipAddresses)
        {
            sanBuilder.AddIpAddress(address);
        }
        req.CertificateExtensions.Add(sanBuilder.Build());

        // Validity starts an hour in the past so that a slightly different clock does not see the
        // certificate as not yet valid, and lasts ten years from there.
        var notBefore = DateTimeOffset.UtcNow.AddHours(-1);
        var notAfter = notBefore.AddYears(10);
        var certificate = req.CreateSelfSigned(notBefore, notAfter);
        return certificate;
    }

    /// <summary>
    /// Overload for a backup held in a stream; it leaves the file path null so the shared
    /// implementation reads the stream.
    /// </summary>
    public static void RestoreBackupAndSetAdminPassword(Stream backupFileStream, CodabixBackupScanOptions scanOptions, (string ProjectDirectory, CodabixProjectSettings Settings)? project,
        (byte[] Salt, byte[] Hash)? adminPassword = null, Func<bool> checkCancelDelegate = null, Action<string> updateStatusDelegate = null)
    {
        RestoreBackupAndSetAdminPassword(null, backupFileStream, scanOptions, project, adminPassword, checkCancelDelegate,
            updateStatusDelegate);
    }

    /// <summary>
    /// Overload for a backup file on disk; it leaves the stream null so the shared implementation
    /// opens the path.
    /// </summary>
    public static void RestoreBackupAndSetAdminPassword(string backupFilePath, CodabixBackupScanOptions scanOptions, (string ProjectDirectory, CodabixProjectSettings Settings)? project,
        (byte[] Salt, byte[] Hash)? adminPassword = null, Func<bool> checkCancelDelegate = null, Action<string> updateStatusDelegate = null)
    {
        RestoreBackupAndSetAdminPassword(backupFilePath, null, scanOptions, project, adminPassword, checkCancelDelegate,
            updateStatusDelegate);
    }

    /// <summary>
    /// Restores the backup, then, when the restore succeeded or reported success before failing,
    /// saves the project settings, initializes and upgrades the database and sets the admin
    /// password, in that order.
    /// </summary>
    private static void RestoreBackupAndSetAdminPassword(string backupFilePath, Stream backupFileStream, CodabixBackupScanOptions scanOptions,
        (string ProjectDirectory, CodabixProjectSettings Settings)? project, (byte[] Salt, byte[] Hash)? adminPassword = null,
        Func<bool> checkCancelDelegate = null, Action<string> updateStatusDelegate = null)
    {
        var restoreFailed = false;
        var restoreSucceeded = false;
        try
        {
            // Wraps the caller's status callback in a new delegate, keeping null as null so the
            // restore sees no callback.
            Action<string> updateStatusDelegateDelegate = updateStatusDelegate switch
            {
                null => null,
                _ => status => updateStatusDelegate(status)
            };

            // Without an explicit project the restore targets the current singleton project
            // directory and settings.
            var restoreProjectDirectory = project?.ProjectDirectory ?? CodabixProjectSettings.InstanceProjectDirectory;
            var restoreProjectSettings = project?.Settings ?? CodabixProjectSettings.Instance;

            void RestoreBackup()
            {
                if (backupFilePath is not null)
                {
                    CodabixBackup.RestoreBackup(backupFilePath, scanOptions, restoreProjectDirectory,
                        restoreProjectSettings, checkCancelDelegate, updateStatusDelegateDelegate,
                        () => restoreSucceeded = true);
                }
                else
                {
                    CodabixBackup.RestoreBackup(backupFileStream, scanOptions, restoreProjectDirectory,
                        restoreProjectSettings, checkCancelDelegate, updateStatusDelegateDelegate,
                        () => restoreSucceeded = true);
                }
            }

            RestoreBackup();
        }
        catch (Exception exception)
        {
            restoreFailed = true;
            // A cancellation overrides any success already reported, so no follow-up steps run
            // after a cancelled restore.
            if (exception is OperationCanceledException)
            {
                restoreSucceeded = false;
            }
            throw;
        }
        finally
        {
            // Runs when nothing threw, or when the restore reported success before an exception; a
            // failure without reported success skips all follow-up steps.
            if (!restoreFailed || restoreSucceeded)
            {
                try
                {
                    if (project.HasValue)
                    {
                        // Settings are saved and reloaded as the singleton before the database
                        // step, which reads the singleton project.
                        CodabixProjectSettings.SaveToDirectory(project.Value.ProjectDirectory, project.Value.Settings);
                        CodabixProjectSettings.InitializeSingletonProjectSettings(project.Value.ProjectDirectory);
                    }

                    CodabixEngine.InitializeAndUpgradeBackEndDatabase(false, true, updateStatusDelegate);

                    if (adminPassword.HasValue)
                    {
                        const string updateStatus = "Setting administrator password...";
                        updateStatusDelegate?.Invoke(updateStatus);
                        CodabixEngine.ResetAdminPassword(adminPassword.Value.Salt, adminPassword.Value.Hash);
                    }
                }
                catch (Exception exception) when (Lorvirix.ExceptionExtensions.CanCatch(exception) && restoreFailed)
                {
                }
            }
        }
    }

    /// <summary>
    /// Returns no routes when static web files are disabled; the flag tells whether a route belongs
    /// to the second, fallback group in ConfigureApplicationForStaticFiles.
    /// </summary>
    private static (string RelativePath, IStaticFileResolver Resolver, bool SpaFallback)[] DetermineRoutesAndStaticFilesSources(string projectDirectory, CodabixProjectSettings projectSettings)
    {
        if (!projectSettings.ServeStaticWebfiles)
        {
            return Array.Empty<(string RelativePath, IStaticFileResolver Resolver, bool SpaFallback)>();
        }

        // The order of these items determines the routing. Define the most specific routes first.
        var staticWebSources = new (string RelativePath, IStaticFileResolver Resolver, bool SpaFallback)[]
        {
            // Tenant extensions.
            (CodabixConstants.TenantExtensionUrlPathRoot, new DirectoryStaticFileResolver(new DirectoryInfo(Path.Combine(projectDirectory, CodabixConstants.WebFilesDirectoryName, CodabixConstants.WebFilesExtensionsDirectoryName)),
                false), false),
            (CodabixConstants.SharedExtensionUrlPathRoot, new DirectoryStaticFileResolver(new DirectoryInfo(Path.Combine(projectDirectory, CodabixConstants.WebFilesDirectoryName, CodabixConstants.WebFilesSharedDirectoryName)),
                true), true),

            // HTML framework.
            (CodabixConstants.HtmlFrameworkUrlPathRoot, new DirectoryStaticFileResolver(new DirectoryInfo(Path.Combine(projectDirectory, CodabixConstants.WebFilesDirectoryName, CodabixConstants.HtmlFrameworkDirectoryNameTarget)),
                true), true),
        };

        return staticWebSources;
    }

    /// <summary>
    /// Registered first, so it wraps every later middleware; the exception is logged with the 500
    /// reason phrase and the request path, then rethrown unchanged.
    /// </summary>
    private static void ConfigureErrorLogging(IApplicationBuilder app)
    {
        app.Use(async (HttpContext context, RequestDelegate next) =>
        {
            try
            {
                await next(context);
            }
            catch (Exception exception)
            {
                var category = IsUnexpectedException(exception) ? CodabixRuntimeLogCategory.Error : CodabixRuntimeLogCategory.Info;
                CodabixRuntimeLog.Log($"{WebServerLogPrefix}: {ReasonPhrases.GetReasonPhrase(StatusCodes.Status500InternalServerError)}: Request path: {context.Request.Path}: {exception.Message}", category);
                throw;
            }
        });
    }

    /// <summary>
    /// Cancellations count as expected and are logged as Info; any other exception is logged as
    /// Error.
    /// </summary>
    private static bool IsUnexpectedException(Exception exception)
    {
        return !(exception is OperationCanceledException);
    }

    /// <summary>
    /// Registers, in pipeline order, the routes without fallback, then the embedded web files under
    /// the HTML framework root, then the fallback routes, so embedded files are registered ahead of
    /// the HTML framework directory on the same root.
    /// </summary>
    private static void ConfigureApplicationForStaticFiles(IApplicationBuilder app, string projectDirectory, CodabixProjectSettings projectSettings)
    {
        EmbeddedFileResolver embeddedFileResolver;
        lock (_staticSyncRoot)
        {
            _embeddedFileResolver ??= new EmbeddedFileResolver("EmbeddedWebFiles");
            embeddedFileResolver = _embeddedFileResolver;
        }

        // Reads the setting on every request rather than once, and ignores the request path it is
        // given.
        Func<string, bool> checkRequestPathCanBehandled = _ =>
        {
            return projectSettings.ServeStaticWebfiles;
        };

        var staticFilesRoutesAndResolvers = DetermineRoutesAndStaticFilesSources(projectDirectory, projectSettings);

        foreach (var resolver in staticFilesRoutesAndResolvers.Where(x => !x.SpaFallback))
        {
            var routeName = resolver.RelativePath;
            var staticFileResolver = resolver.Resolver;
            // Every resolver, including the embedded one, is wrapped in GzipAwareFileResolver.
            StaticFileMiddleware.UseSpaStaticFiles(app, new GzipAwareFileResolver(staticFileResolver), routeName, checkRequestPathCanBehandled);
        }

        StaticFileMiddleware.UseSpaStaticFiles(app, new GzipAwareFileResolver(embeddedFileResolver), CodabixConstants.HtmlFrameworkUrlPathRoot, checkRequestPathCanBehandled);

        var pathsRedirectedToIndexAsDefaultFile = staticFilesRoutesAndResolvers.Where(x => x.SpaFallback);
        foreach (var resolver in pathsRedirectedToIndexAsDefaultFile)
        {
            var routeName = resolver.RelativePath;
            var staticFileResolver = resolver.Resolver;
            StaticFileMiddleware.UseSpaStaticFiles(app, new GzipAwareFileResolver(staticFileResolver), routeName, checkRequestPathCanBehandled);
        }
    }

    /// <summary>
    /// Validates the singleton project settings, builds the pipeline and starts listening; the
    /// returned list pairs each binding that failed with its exception.
    /// </summary>
    public List<(CodabixHttpBinding, Exception Exception)> StartWebServer(IEnumerable<(CodabixHttpBinding, bool)> bindings)
    {
        if (_webServer != null)
        {
            throw new InvalidOperationException();
        }

        var projectDirectory = CodabixProjectSettings.InstanceProjectDirectory;
        var projectSettings = CodabixProjectSettings.Instance;
        projectSettings.ValidateForStartUp();

        // Order matters: error logging wraps everything, and static files are only reached when
        // the engine handler calls its next delegate.
        void Configure(IApplicationBuilder app)
        {
            ConfigureErrorLogging(app);
            ConfigureRequestExecution(app);
            ConfigureApplicationForStaticFiles(app, projectDirectory, projectSettings);
        }

        _webServer = new WebServerFactory(projectSettings.WebServerMode, bindings, Configure);

        // Go is called only after _webServer has been assigned, so the field is set before any
        // binding is tried.
        return _webServer.Go();
    }

    private void ConfigureRequestExecution(IApplicationBuilder app)
    {
        // the engine's /api/service and /syncer are WebSocket endpoints: without this middleware no request is one
        app.UseWebSockets();
        // ASP.NET Core calls this factory once while building the pipeline, passing the delegate
        // of the static file middleware that follows.
        app.Use(CreateSetRequestResponseAndProcessMiddleware);
    }

    /// <summary>
    /// Publishes a new gate before the engine starts, so requests arriving during startup wait
    /// instead of being refused, and opens it when startup finishes.
    /// </summary>
    public bool StartEngine(bool initializeDatabase = false, bool upgradeDatabase = false, List<(CodabixHttpBinding Binding, Exception Exception)> httpBindingErrors = null,
        Action<Action> scheduleRestoreCallback = null, Action<string, CodabixRuntimeLogCategory> serviceLogCallback = null,
        Action<string> updateStatusCallback = null)
    {
        if (_engineState != null)
        {
            throw new InvalidOperationException();
        }

        RequestGate engineState;
        lock (_sync)
        {
            // The semaphore starts at zero, so every request that sees it blocks until startup
            // ends.
            engineState = new RequestGate
            {
                EngineWaitHandler = new SemaphoreSlim(0),
            };
            _engineState = engineState;
        }

        _engineProgressStatus = "Engine is starting...";
        try
        {
            var projectDirectory = CodabixProjectSettings.InstanceProjectDirectory;
            var projectSettings = CodabixProjectSettings.Instance;
            projectSettings.ValidateForStartUp();

            // The backup provider only gets a restore delegate when a scheduler is supplied;
            // otherwise it receives null.
            var backupProvider = new BackupProvider(projectDirectory, projectSettings, scheduleRestoreCallback switch
            {
                null => default(Action<FileStream, CodabixBackupScanOptions, (byte[] Salt, byte[] Hash)?, Action, Action<Exception>>),
                _ => (stream, options, adminPassword, restoreSucceeded, scheduleExceptionCallback) =>
                {
                    // The scheduled job stops this engine, restores from the uploaded stream,
                    // reports success or the exception, disposes the stream and then starts the
                    // engine again without initializing the database.
                    scheduleRestoreCallback(() =>
                    {
                        // the running engine holds the project (its lock file): it stops for the restore and starts again
                        StopEngine(serviceLogCallback, updateStatusCallback);
                        try
                        {
                            RestoreBackupAndSetAdminPassword(stream, options, (projectDirectory, projectSettings), adminPassword, null, null);
                            restoreSucceeded();
                        }
                        catch (Exception exception)
                        {
                            scheduleExceptionCallback(exception);
                        }
                        finally
                        {
                            // the uploaded backup's temporary file is deleted when it is closed
                            stream.Dispose();
                        }

                        // Runs whether or not the restore threw, because the exception was handed
                        // to the callback instead of propagating.
                        StartEngine(false, upgradeDatabase, httpBindingErrors, scheduleRestoreCallback, serviceLogCallback, updateStatusCallback);
                    });
                }
            });

            var success = CodabixEngine.StartEngine(initializeDatabase, upgradeDatabase, backupProvider, httpBindingErrors,
                () => engineState.StopCallback?.Invoke(),
                serviceLogCallback,
                status =>
                {
                    _engineProgressStatus = status;
                    updateStatusCallback?.Invoke(status);
                });

            lock (_sync)
            {
                // Requests woken below read this flag to tell a started engine from a failed
                // start.
                engineState.EngineInitialized = true;
                if (engineState.HttpRequestsWaiting > 0)
                {
                    // Wakes exactly the requests counted as waiting; e.g. with three waiting,
                    // Release(3) wakes all three and the last one to decrement the count to zero
                    // disposes the semaphore.
                    engineState.EngineWaitHandler.Release(engineState.HttpRequestsWaiting);
                }
                else
                {
                    // Else we will never release the semaphore again.
                    engineState.EngineWaitHandler.Dispose();
                }
                // Cleared so that requests arriving from now on skip waiting entirely.
                engineState.EngineWaitHandler = null;
            }

            return success;
        }
        catch
        {
            lock (_sync)
            {
                // A failed start removes the gate so new requests get 503; the released waiters
                // find EngineInitialized false and answer 503 as well.
                _engineState = null;
                if (engineState.HttpRequestsWaiting > 0)
                {
                    engineState.EngineWaitHandler.Release(engineState.HttpRequestsWaiting);
                }
                else
                {
                    // Else we will never release the semaphore again.
                    engineState.EngineWaitHandler.Dispose();
                }
            }
            throw;
        }
        finally
        {
            _engineProgressStatus = null;
        }
    }

    /// <summary>
    /// Does nothing without a running engine; otherwise it detaches the gate and lets the engine
    /// stop, the engine waiting through StopCallback for in-flight requests to finish.
    /// </summary>
    public void StopEngine(Action<string, CodabixRuntimeLogCategory> serviceLogCallback = null,
        Action<string> updateStatusCallback = null)
    {
        if (_engineState == null)
        {
            return;
        }

        _engineProgressStatus = "Engine will stop...";
        try
        {
            SemaphoreSlim gracefullyWaitHandler = null;
            RequestGate engineState;
            lock (_sync)
            {
                // Clearing _engineState under the same lock the middleware uses means no request
                // can be counted on this gate after this point.
                engineState = _engineState;
                _engineState = null;
                var httpRequestsBeingHandled = engineState.HttpRequestsBeingHandled;
                // A semaphore is only needed when requests are in flight; e.g. with two running,
                // the second to finish brings the count to zero and releases it.
                if (httpRequestsBeingHandled > 0)
                {
                    gracefullyWaitHandler = new SemaphoreSlim(0);
                    engineState.GracefullyWaitHandler = gracefullyWaitHandler;
                }
            }

            var waitForHttpRequestsToEnd = false;
            // Invoked by the engine through the stop callback registered in StartEngine; it blocks
            // until the last request releases the semaphore, or returns at once when none were
            // running.
            void GracefullyWaitHandlerDelegate()
            {
                gracefullyWaitHandler?.Wait();
                waitForHttpRequestsToEnd = true;
            }

            engineState.StopCallback = GracefullyWaitHandlerDelegate;

            CodabixEngine.StopEngine(serviceLogCallback, s =>
            {
                _engineProgressStatus = s;
                updateStatusCallback?.Invoke(s);
            });
            // If the engine returned without invoking the stop callback, the wait for requests
            // never happened and the stop is reported as an error.
            if (!waitForHttpRequestsToEnd)
            {
                throw new InvalidOperationException();
            }
        }
        finally
        {
            _engineProgressStatus = null;
        }
    }

    /// <summary>
    /// Disposes the server and clears the field so StartWebServer can be called again.
    /// </summary>
    public void StopWebServer()
    {
        if (_webServer == null)
        {
            return;
        }

        _webServer.Dispose();
        _webServer = null;
    }

    /// <summary>
    /// Builds the middleware that answers the status path directly and sends every other request
    /// through the request gate into the engine's handler.
    /// </summary>
    private RequestDelegate CreateSetRequestResponseAndProcessMiddleware(RequestDelegate next)
    {
        // The engine's handler receives a callback that unwraps the adapter and forwards the raw
        // HttpContext to the next middleware.
        var requestHandler = CodabixEngine.GetHttpRequestHandler(
            context => new ValueTask(next(((HttpContextAdapter)context).HttpContext)));

        async Task DoWork(HttpContext httpContext)
        {
            if (httpContext.Request.Path == EngineProgressStatusUrlPath)
            {
                var context = new HttpContextAdapter(httpContext);

                // The response is a JSON object with a single Status property, which is null while
                // no start or stop is running.
                var engineProgressStatus = new JObject();
                engineProgressStatus["Status"] = _engineProgressStatus;
                var contentAsBytes = Encoding.UTF8.GetBytes(engineProgressStatus.ToString(Formatting.None));
                httpContext.Response.ContentType = "application/json";

                CodabixEngine.AddHttpResponseCorsHeaders(context);

                // Content-Length is set from the encoded bytes before writing, so the body is not
                // sent chunked.
                httpContext.Response.ContentLength = contentAsBytes.Length;
                await using var responseBodyStream = httpContext.Response.Body;
                await responseBodyStream.WriteAsync(contentAsBytes);

                return;
            }

            // See the implementation of "StartEngine" and "StopEngine" for more info.
            SemaphoreSlim engineWaitHandler = null;
            RequestGate engineState;
            // Every request that finds a gate is counted as in flight before anything else, and
            // additionally as waiting if startup is still running.
            lock (_sync)
            {
                engineState = _engineState;
                if (engineState != null)
                {
                    engineState.HttpRequestsBeingHandled++;
                    engineWaitHandler = engineState.EngineWaitHandler;
                    if (engineWaitHandler != null)
                    {
                        engineState.HttpRequestsWaiting++;
                    }
                }
            }

            // No engine has been started, or it is stopping, so the request is refused without
            // reaching the engine.
            if (engineState == null)
            {
                httpContext.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                return;
            }

            try
            {
                if (engineWaitHandler != null)
                {
                    await engineWaitHandler.WaitAsync();

                    bool engineInitialized;
                    lock (_sync)
                    {
                        engineInitialized = engineState.EngineInitialized;
                        engineState.HttpRequestsWaiting--;

                        // The last waiter disposes the startup semaphore, since StartEngine
                        // released it and only cleared its own reference.
                        if (engineState.HttpRequestsWaiting == 0)
                        {
                            engineWaitHandler.Dispose();
                        }
                    }

                    // The engine failed to start while this request waited, so it is refused.
                    if (!engineInitialized)
                    {
                        httpContext.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                        return;
                    }
                }

                var context = new HttpContextAdapter(httpContext);
                await requestHandler(context);
            }
            finally
            {
                // Runs for refused waiters too, so the in-flight count always returns to its value
                // before this request.
                lock (_sync)
                {
                    engineState.HttpRequestsBeingHandled--;
                    // GracefullyWaitHandler is only set by StopEngine, so this release happens
                    // only while a stop is waiting.
                    if (engineState.HttpRequestsBeingHandled == 0 && engineState.GracefullyWaitHandler != null) // Means: Last request has finished.
                    {
                        engineState.GracefullyWaitHandler.Release();
                    }
                }
            }
        }

        return DoWork;
    }

    /// <summary>
    /// Holds the state of one engine run shared by StartEngine, StopEngine and the request
    /// middleware; all of its properties are read and written under _sync.
    /// </summary>
    private sealed class RequestGate
    {
        public bool EngineInitialized { get; set; }

        public SemaphoreSlim EngineWaitHandler { get; set; }

        public int HttpRequestsWaiting { get; set; }

        public int HttpRequestsBeingHandled { get; set; }

        public SemaphoreSlim GracefullyWaitHandler { get; set; }

        public Action StopCallback { get; set; }
    }
}
