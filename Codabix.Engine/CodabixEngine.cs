/*
 * Runs the engine's lifecycle: start, stop, license checks, the project lock file, mounted network
 * shares and the engine's HTTP entry point. StartEngine moves the state from Disposed through
 * Starting to Started. It collects startup messages until the service logger exists, then replays
 * them. It also starts background threads that share one shutdown semaphore. StopEngine and a
 * failed start undo these steps in reverse and return the state to Disposed. Shared state sits in
 * static fields. The license object is guarded by _licenseSyncRoot, and the network resource list
 * is locked while the reconnect thread adds to it. GetHttpRequestHandler routes engine paths to
 * engine handlers and passes every other path to the route registry.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Codabix.Common;
using Codabix.Configuration;
using Codabix.Engine.Backup;
using Codabix.Engine.HttpHandler;
using Codabix.Engine.Licensing;
using Codabix.EntityModel;
using Codabix.Environment;
using Codabix.Handlers.Configuration;
using Codabix.HttpHandler;
using Codabix.Logging;
using Codabix.NamedInstance;
using Codabix.Security;
using Codabix.Threading;
using Codabix.Threading.Utils;
using Opc.UaFx.Server;
using Lorvirix;

namespace Codabix.Engine
{
    public static partial class CodabixEngine
    {
        /// <summary>
        /// Holds the backupProvider argument of the last StartEngine call, which may be null;
        /// GetBackupProvider returns it.
        /// </summary>
        private static ICodabixBackupProvider SafeBackupProvider;

        /// <summary>
        /// Built in StartEngine from the catalog list and started there; StopEngine stops it. It is
        /// not cleared after stopping.
        /// </summary>
        private static ServiceHost _CodabixEngineProviderServices;

        /// <summary>
        /// Lifecycle state, read and written through GetState and SetState so that each access has
        /// a full memory barrier. A failed start moves it from Starting back to Disposed.
        /// </summary>
        private static CodabixEngineStatus CodabixEngineInternalStatus;

        /// <summary>
        /// Set only by EnableScriptManager while starting; cleared on stop and on a failed inner
        /// startup.
        /// </summary>
        private static bool UseCodabixScriptManager;

        /// <summary>
        /// Service log writer under "logs/service". Created in StartEngine and disposed by
        /// StopEngine or by a failed startup; ReportExceptionToLog allows it to be null.
        /// </summary>
        private static CodabixLogger _CodabixRuntimeLogger;

        /// <summary>
        /// Shared license manager, created by InitializeLicense. Every access in this class locks
        /// _licenseSyncRoot.
        /// </summary>
        private static LicenseManager _CodabixLicenseObject;

        /// <summary>
        /// Takes the values 0 and 1. TestLicense uses it to report a license exception only once,
        /// and the LicenseCodeValue setter puts it back to 0 so the next failure is reported again.
        /// </summary>
        private static int _LicenseExceptionReported;

        /// <summary>
        /// Created and started inside StartEngine's inner try; stopped and set to null on stop or
        /// on a failed startup.
        /// </summary>
        private static CodabixTimeoutManager _TimeoutManager;

        /// <summary>
        /// Opened network resources. The same list instance is the lock object shared with the
        /// reconnect thread, which adds resources that reconnect later.
        /// </summary>
        private static List<CodabixWindowsNetworkResource> _CodabixWindowsNetworkResource;

        /// <summary>
        /// Exists only when some configured network mounts failed at startup. Releasing
        /// _ReconnectResourcesSemaphore tells it to exit.
        /// </summary>
        private static Thread _ReconnectResourcesThread;

        private static SemaphoreSlim _ReconnectResourcesSemaphore;

        /// <summary>
        /// Kept so that the exact delegate instance that was subscribed can be unsubscribed again.
        /// </summary>
        private static UnhandledExceptionEventHandler _UnhandledExceptionEventListener;

        private static EventHandler<FirstChanceExceptionEventArgs> _FirstChanceExceptionEventListener;

        /// <summary>
        /// Created only at the end of a successful StartEngine. StopEngine cancels it and then
        /// disposes it; GetShutdownToken hands out its token.
        /// </summary>
        private static volatile CancellationTokenSource CancellationTokenSource;
        
        /// <summary>
        /// Open handle on the "~lock" file with FileShare.None. While it stays open, no other
        /// process can open the lock file.
        /// </summary>
        private static FileStream LockFileStream;
        
        /// <summary>
        /// Shutdown signal shared by the log, license, thread pool monitor and garbage collection
        /// threads. Each thread exits as soon as a Wait on it succeeds.
        /// </summary>
        private static SemaphoreSlim RuntimeLogSemaphore;
        
        /// <summary>
        /// Background threads started by StartEngine; ReleaseCommunicationThreads joins each of
        /// them and clears its field.
        /// </summary>
        private static Thread RuntimeLogs;
        private static Thread LicenseChecker;
        private static Thread ThreadPoolMonitor;
        private static Thread GarbageCollectionThread;
        
        /// <summary>
        /// The serviceLogCallback of the current start, kept so TestLicense can report license
        /// errors outside StartEngine.
        /// </summary>
        private static Action<string, CodabixRuntimeLogCategory> CodabixRuntimeLogAction;

        /// <summary>
        /// Guards _CodabixLicenseObject. It is also handed out by GetLicenseLock and passed to
        /// HistoryServiceCatalog, so outside code locks the same object.
        /// </summary>
        private static readonly object _licenseSyncRoot = new object();

        public static CodabixTimeoutManager TimeoutManager
        {
            get
            {
                return _TimeoutManager;
            }
        }

        /// <summary>
        /// Pair of the current license code and whether it is stored. Both are read from
        /// GetLicenseCode under the lock so that they match each other.
        /// </summary>
        public static ValueTuple<string, bool> LicenseCodeValue
        {
            get
            {
                lock (_licenseSyncRoot)
                {
                    if (_CodabixLicenseObject == null)
                        throw new InvalidOperationException();
                    return new ValueTuple<string, bool>(_CodabixLicenseObject.GetLicenseCode().Value,
                        _CodabixLicenseObject.GetLicenseCode().ValueIsStored);
                }
            }
            
            // Requires InitializeLicense to have run first; RunCheckLicenseThread uses this setter
            // to publish license codes it reloaded.
            set
            {
                lock (_licenseSyncRoot)
                {
                    if (_CodabixLicenseObject == null)
                        throw new InvalidOperationException();
                    _CodabixLicenseObject.SetLicenseCode(value.Item1, value.Item2);
                    // Re-arms the one-time license error report, so a failure under the new code
                    // is logged again.
                    _LicenseExceptionReported = 0;

                    Thread.MemoryBarrier();
                }
            }
        }

        internal static ICodabixBackupProvider GetBackupProvider()
        {
            return SafeBackupProvider;
        }

        internal static CodabixEngineStatus GetState()
        {
            // The barrier before the read keeps a stale state value from being returned to a
            // thread other than the writer.
            Thread.MemoryBarrier();
            return CodabixEngineInternalStatus;
        }

        internal static void SetState(CodabixEngineStatus value)
        {
            // The barrier after the write makes the new state visible to other threads before the
            // caller goes on.
            CodabixEngineInternalStatus = value;
            Thread.MemoryBarrier();
        }

        internal static LicenseManager GetLicense()
        {
            return _CodabixLicenseObject;
        }

        internal static object GetLicenseLock()
        {
            return _licenseSyncRoot;
        }

        internal static ServiceHost GetServiceHost()
        {
            return _CodabixEngineProviderServices;
        }

        internal static bool IsScriptManagerEnabled()
        {
            return UseCodabixScriptManager;
        }

        internal static CancellationToken GetShutdownToken()
        {
            // Throws if called before the first successful StartEngine, because the source is
            // created only at its end.
            return CancellationTokenSource.Token;
        }

        /// <summary>
        /// Returns a new codabix engine http request handler.
        /// <para>
        /// All codabix engine http request handlers are combined into this handler.
        /// <paramref name="next"/> is used if nothing can be handled by the codabix engine.
        /// </para>
        /// </summary>
        /// <param name="next"></param>
        /// <returns></returns>
        public static CodabixHttpRequestHandler GetHttpRequestHandler(CodabixHttpRequestHandler next)
        {
            // The fallback route handler is built once for each GetHttpRequestHandler call, not
            // once for each request.
            var routeHandler = HttpRouteRegistry.GetInstance().CreateRequestHandler(next);

            return InitialHandler;

            async ValueTask InitialHandler(ICodabixHttpContext httpContext)
            {
                // Added before routing, so requests handed on to routeHandler get the CORS headers
                // too.
                AddHttpResponseCorsHeaders(httpContext);

                var context = new EngineHttpContext(httpContext);

                // A null result means the path is not one of the engine's own paths; the request
                // then goes to the route registry.
                var handler = CreateCodabixEngineHttpHandler(context);
                
                if (handler != null)
                {
                    // When method validation fails, the handler is not run and the request is not
                    // passed to routeHandler.
                    if (CodabixHttpUtilities.ValidateHttpMethod(httpContext, true))
                    {
                        await CodabixTaskFactory.WrapTaskExecution(async () =>
                        {
                            await handler.HandleRequestAsync(context);
                            // A handler may set a Renderer on the context; rendering happens only
                            // after the handler has finished.
                            if (context.Renderer != null)
                                await context.Renderer.RenderAsync(context);
                        }, false);
                    }
                }
                else
                    await routeHandler(httpContext);
            }
        }
        
        /// <summary>
        /// Adds three CORS headers, allowing credentials, any origin and a fixed list of request
        /// headers.
        /// </summary>
        public static void AddHttpResponseCorsHeaders(ICodabixHttpContext context)
        {
            context.Response.AppendHeader("Access-Control-Allow-Credentials", "true");
            context.Response.AppendHeader("Access-Control-Allow-Origin", "*");
            context.Response.AppendHeader("Access-Control-Allow-Headers", "Accept, Accept-CH, Access-Control-Allow-Credentials, Access-Control-Allow-Origin, Access-Control-Allow-Headers, Access-Control-Allow-Methods, Access-Control-Request-Method, Access-Control-Request-Headers, Content-Type, Content-Length, Authorization, Credential, X-Requested-With, X-Real-IP");
        }
        
        /// <summary>
        /// Enables the usage of the script manager in
        /// the calling assembly.
        /// </summary>
        public static void EnableScriptManager()
        {
            // Has effect only while StartEngine runs; calls in any other state are ignored without
            // an error.
            if (GetState() != CodabixEngineStatus.Starting)
                return;

            // Only a caller whose assembly name matches this exact string can enable the script
            // manager.
            if (Assembly.GetCallingAssembly().GetName().Name == "Codabix.ScriptInterfacePlugin")
            {
                UseCodabixScriptManager = true;
                Thread.MemoryBarrier();
            }
        }

        /// <summary>
        /// Creates the license instance if it does not exist yet.
        /// </summary>
        public static void InitializeLicense()
        {
            // Calling it more than once does no harm. It must run before StartEngine, which throws
            // InvalidOperationException when the license object is missing.
            lock (_licenseSyncRoot)
            {
                if (_CodabixLicenseObject == null)
                    _CodabixLicenseObject = new LicenseManager(true);
            }
        }

        /// <summary>
        /// Starts the codabix runtime.
        /// </summary>
        /// <param name="initializeDatabase">
        /// If true, the initialization script will be executed before the databases are searched.
        /// </param>
        /// <param name="upgradeDatabase">
        /// If true, the migration scripts will be executed before the databases are searched.
        /// </param>
        /// <param name="backupProvider">
        /// The backup provider which should be used by the codabix engine.
        /// </param>
        /// <param name="httpBindingErrors">
        /// If set, binding errors which occurred before the engine was started; they are logged.
        /// </param>
        /// <param name="waitForOutstandingRequestsCallback">
        /// If set, a callback to be triggered before plugins receive their stop request.
        /// </param>
        /// <param name="serviceLogCallback">
        /// The log callback which should be used by the codabix engine to notify about
        /// the codabix engine health status.
        /// </param>
        /// <param name="updateStatusCallback">
        /// If set, a status callback which will be invoked periodically while the engine is starting.
        /// </param>
        /// <returns>
        /// The result of the database initialization and upgrade.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Must not be called simultaneously from multiple threads.
        /// </exception>
        public static bool StartEngine(
            bool initializeDatabase = false,
            bool upgradeDatabase = false,
            ICodabixBackupProvider backupProvider = null,
            List<ValueTuple<CodabixHttpBinding, Exception>> httpBindingErrors = null,
            Action waitForOutstandingRequestsCallback = null,
            Action<string, CodabixRuntimeLogCategory> serviceLogCallback = null,
            Action<string> updateStatusCallback = null)
        {
            // Rejects unsupported process architectures before any state changes.
            if (!FlagHolder.IsSupportedArchitecture())
                throw new InvalidOperationException("Architecture Not Supported. " +
                                                    "Supported architectures are x64 and aarch64.");

            // Starting is allowed only from Disposed. A second concurrent call finds the state
            // Starting and throws.
            if (GetState() != CodabixEngineStatus.Disposed)
                throw new InvalidOperationException();

            // Evaluates the project settings getter here, so an exception from it happens before
            // the state becomes Starting.
            GC.KeepAlive(CodabixProjectSettings.Instance);

            SetState(CodabixEngineStatus.Starting);

            bool shouldResetLicenseFile;

            // Every failure after this point reaches the outer catch, which returns the engine to
            // Disposed and rethrows.
            try
            {
                SafeBackupProvider = backupProvider;
                CodabixRuntimeLogAction = serviceLogCallback;
                // Publishes the provider and callback to other threads before the background
                // threads start.
                Thread.MemoryBarrier();

                // The service logger does not exist yet. Messages are kept here with their UTC
                // time and replayed once it starts.
                var logActionAggregatedMessages = new List<(string Message, CodabixRuntimeLogCategory Category, DateTime Timestamp)>();

                var runtimeMessage = CreateRuntimeMessage(serviceLogCallback != null);

                // The banner is queued with the Warning category, while the callback receives it
                // as Information.
                logActionAggregatedMessages.Add((runtimeMessage,
                    CodabixRuntimeLogCategory.Warning, DateTime.UtcNow));

                serviceLogCallback?.Invoke(runtimeMessage, CodabixRuntimeLogCategory.Information);

                // One semaphore serves as the shutdown signal for all background threads started
                // below.
                var shutdownSignal = new SemaphoreSlim(0);
                RuntimeLogSemaphore = shutdownSignal;

                RuntimeLogs = new Thread(() => RunRuntimeLogsThread(shutdownSignal));
                RuntimeLogs.Start();

                LicenseChecker = new Thread(() => RunCheckLicenseThread(shutdownSignal));
                LicenseChecker.Start();

                // The thread pool monitor runs only when a service log callback is present.
                if (serviceLogCallback != null)
                {
                    ThreadPoolMonitor = new Thread(() => RunThreadPoolMonitorThread(shutdownSignal));
                    ThreadPoolMonitor.Start();
                }

                var projectDirectory = CodabixProjectSettings.InstanceProjectDirectory;

                CodabixProjectSettings projectSettings = CodabixProjectSettings.Instance;

                // Sets the directory environment variables before any settings that refer to them
                // are used.
                AdjustEnvironmentDirectories(projectDirectory);

                if (projectSettings.ForceGarbageCollection)
                {
                    logActionAggregatedMessages.Add(("Monitoring system memory", CodabixRuntimeLogCategory.Warning,
                        DateTime.UtcNow));

                    GarbageCollectionThread = new Thread(() => RunGarbageCollectionThread(shutdownSignal));
                    GarbageCollectionThread.Start();
                }

                // The list is put in the field before mounting, so the outer catch can dispose
                // every resource that was opened.
                var networkResources1 = new List<CodabixWindowsNetworkResource>();
                
                var networkResourceErrorMessage = new StringBuilder();

                var failedReconnectAttemps1 = new List<CodabixFileAccessPermission>();

                _CodabixWindowsNetworkResource = networkResources1;

                // Only permissions with a non-null drive are mounted. An empty drive string means
                // the share is mounted without a drive letter.
                var fileAccessPermissions = projectSettings.AccessSecurity.FileAccessPermissions
                    .Where(f => f.NetworkConnectionDrive != null);

                if (fileAccessPermissions.Any())
                    logActionAggregatedMessages.Add(("Mounting filesystem network folders",
                        CodabixRuntimeLogCategory.Debug, DateTime.UtcNow));

                foreach (var a in fileAccessPermissions)
                {
                    string drive = null;

                    // A drive "Z" becomes "Z:" on Windows, where VolumeSeparatorChar is ':'.
                    if (a.NetworkConnectionDrive.Length > 0)
                        drive = a.NetworkConnectionDrive + Path.VolumeSeparatorChar;

                    try
                    {
                        networkResources1.Add(CreateNetworkResource(a, drive));
                    }
                    catch (Exception e) when (e.CanCatch())
                    {
                        // A failed mount does not stop startup. It is kept for the reconnect
                        // thread and added to one combined warning.
                        failedReconnectAttemps1.Add(a);

                        networkResourceErrorMessage.AppendLine();
                        networkResourceErrorMessage.Append("\"" + a.Path + "\"");
                        if (drive != null)
                            networkResourceErrorMessage.Append(" (" + drive + ")");

                        networkResourceErrorMessage.Append(": " + e.Message);
                    }
                }

                // When any mount failed, a thread retries the failed mounts every 30 seconds; the
                // ones that succeed join networkResources1.
                if (failedReconnectAttemps1.Count > 0)
                {
                    _ReconnectResourcesSemaphore = new SemaphoreSlim(0);

                    _ReconnectResourcesThread = CodabixTaskFactory.CreateThread(
                        () => ReconnectResources(_ReconnectResourcesSemaphore, networkResources1, failedReconnectAttemps1));

                    _ReconnectResourcesThread.Start();

                    var s = "Failed to mount all configured access permissions. Will try to re-establish " +
                            "connections. Errors are: " + networkResourceErrorMessage;

                    logActionAggregatedMessages.Add((s, CodabixRuntimeLogCategory.Warning, DateTime.UtcNow));

                    serviceLogCallback?.Invoke(s, CodabixRuntimeLogCategory.Warning);
                }

                CodabixEngineLicenseException licenseError;

                bool isLicenseErrorPermanent;
                
                bool isLicenseFileOutdated;

                // The whole license check sequence runs under the license lock, so other threads
                // never see it half done.
                lock (_licenseSyncRoot)
                {
                    if (_CodabixLicenseObject == null)
                        throw new InvalidOperationException("Internal CodabixLicense instance has gone missing.");

                    licenseError = _CodabixLicenseObject.CheckLicense(true);

                    _CodabixLicenseObject.TestLicense();

                    isLicenseErrorPermanent = _CodabixLicenseObject.IsLicenseErrorPermanent();
                    
                    isLicenseFileOutdated = _CodabixLicenseObject.IsLicenseFileOutdated();

                    _CodabixLicenseObject.UpdateLicense();
                }

                // A non-permanent license error adds a hint that the license will be refreshed; a
                // permanent error gets only the message.
                if (licenseError != null)
                {
                    var licenseErrorMessage = "LICENSE ERROR: " + licenseError.Message +
                        (!isLicenseErrorPermanent
                            ? System.Environment.NewLine + @"codabix engine will try to refresh the license. If the issue still persists the runtime will be released.
example: /codabix/bin/resources/en-gb.messages.json -> LicenseHandlingSettingsStartupError"
                            : string.Empty);

                    logActionAggregatedMessages.Add((licenseErrorMessage, CodabixRuntimeLogCategory.Critical,
                        DateTime.UtcNow));

                    serviceLogCallback?.Invoke(licenseErrorMessage, CodabixRuntimeLogCategory.Critical);
                }
                else if (isLicenseFileOutdated)
                {
                    var s = "Internal license file out of date, but it is still valid and will be " +
                            "updated during the next update cycle and is the recommended way.";

                    logActionAggregatedMessages.Add((s, CodabixRuntimeLogCategory.Warning, DateTime.UtcNow));

                    serviceLogCallback?.Invoke(s, CodabixRuntimeLogCategory.Warning);
                }

                // Throws ArgumentException if another process holds the project lock, and the
                // outer catch then undoes the earlier steps.
                CreateLockFile(projectDirectory);

                // Creates "plugins" and two further project subfolders; a failure to create any of
                // them is ignored.
                foreach (var l in new[] { "plugins", StringTable.GetString2(-1202357400), StringTable.GetString2(-1202357383) })
                {
                    try
                    {
                        Directory.CreateDirectory(Path.Combine(projectDirectory, l));
                    }
                    catch (Exception e) when (e.CanCatch())
                    {
                    }
                }

                // Only after the service logger has started can the queued messages be written.
                _CodabixRuntimeLogger = new CodabixLogger(Path.Combine(projectDirectory, "logs", "service"),
                    false, true, true, true, true, null);

                _CodabixRuntimeLogger.Start();

                ConfigurationHandler.Initialize();

                // Replays the messages queued before the logger existed, each with its original
                // timestamp and category.
                foreach (var l in logActionAggregatedMessages)
                    CodabixRuntimeLog.Log(l.Message, l.Category, l.Timestamp);

                // HTTP binding errors from before startup are logged as errors and sent to the
                // callback as Critical.
                if (httpBindingErrors?.Count > 0)
                {
                    var sb = new StringBuilder();
                    foreach (var h in httpBindingErrors)
                    {
                        var binding = h.Item1;
                        var exception = h.Item2;

                        sb.AppendLine();
                        sb.Append("\"" + binding.BindingURL + "\": " + exception.Message);

                        // The messages of all inner exceptions are added to each binding error
                        // line.
                        for (var e = exception.InnerException; e != null; e = e.InnerException)
                            sb.Append(" " + e.Message);
                    }

                    var s = "Could not apply some configured bindings: " + sb;

                    CodabixRuntimeLog.LogError(s);

                    serviceLogCallback?.Invoke(s, CodabixRuntimeLogCategory.Critical);
                }

                // The lambda captures serviceLogCallback so that a crash can be reported through
                // the callback before the process fails fast.
                _UnhandledExceptionEventListener =
                    (sender, args) => OnUnhandledException(sender, args, serviceLogCallback);

                AppDomain.CurrentDomain.UnhandledException +=
                    _UnhandledExceptionEventListener;

                _FirstChanceExceptionEventListener = OnFirstChanceException;

                AppDomain.CurrentDomain.FirstChanceException +=
                    _FirstChanceExceptionEventListener;

                // The scheduler is published globally here but is only started at the end of the
                // inner try, after the service host has started.
                var scheduler = new CodabixScheduler();

                CodabixEntityTaskScheduler.Scheduler = scheduler;

                Thread.MemoryBarrier();

                // The inner try undoes the steps from here on when database, security or service
                // startup fails.
                try
                {
                    // The value returned by StartEngine comes from the database upgrade.
                    shouldResetLicenseFile =
                        Database.UpgradeProjectDatabases(initializeDatabase,
                            upgradeDatabase,
                            updateStatusCallback);
                    
                    // The password security and signing keys loaded from the database become the
                    // global instances.
                    var dbSecurity = Database.LoadSecurityKeys(null);

                    CodabixPasswordSecurity.Instance = dbSecurity.Item1;
                    
                    CodabixSigning.Instance = dbSecurity.Item2;

                    _TimeoutManager = new CodabixTimeoutManager();
                    
                    _TimeoutManager.Start(null);

                    // The entity status logger gets a null path here, unlike the service logger's
                    // directory.
                    var approvedCodabixEntityStatusLogger =
                        new CodabixLogger((string)null, true, true, true, false, true, null);

                    CodabixEntityStatus.CodabixEntityStatusLogger =
                        approvedCodabixEntityStatusLogger;

                    approvedCodabixEntityStatusLogger.Start();

                    // The service host combines eight service hosts. The history catalog receives
                    // the plugin store and project plugin folders, the stop callback, the shared
                    // license object and lock, and whether a license error occurred.
                    _CodabixEngineProviderServices =
                        ServiceHost.Create(new ICodabixServiceHost[]
                        {
                            NodeServiceCatalog.Create(),

                            CoreServiceCatalog.Create(),

                            AlternateHandler.Create(),

                            BackupServiceCatalog.Create(),

                            DefaultDeserializer.Create(),

                            PassThroughHandler.Create(),

                            DefaultServiceHost.Create(),

                            HistoryServiceCatalog.Create(
                                GetPluginStoreDirectory(),
                                Path.Combine(projectDirectory, "plugins"),
                                waitForOutstandingRequestsCallback,
                                _CodabixLicenseObject,
                                _licenseSyncRoot,
                                licenseError != null)
                        });

                    Thread.MemoryBarrier();

                    // Services start with the status callback, so long starts can report progress
                    // to it.
                    _CodabixEngineProviderServices.Start(updateStatusCallback);

                    scheduler.Start();
                }
                catch (Exception ex)
                {
                    // Undoes the inner steps in roughly reverse order. It uses null-conditional
                    // calls because the failure may have occurred before those objects were
                    // created.
                    scheduler.Dispose();

                    CodabixEntityTaskScheduler.Scheduler = null;

                    UseCodabixScriptManager = false;

                    Thread.MemoryBarrier();

                    CodabixEntityStatus.CodabixEntityStatusLogger?.Dispose();

                    CodabixEntityStatus.CodabixEntityStatusLogger = null;

                    _TimeoutManager?.Stop(null);

                    _TimeoutManager = null;

                    AppDomain.CurrentDomain.FirstChanceException -= 
                        _FirstChanceExceptionEventListener;

                    AppDomain.CurrentDomain.UnhandledException -= 
                        _UnhandledExceptionEventListener;

                    ConfigurationHandler.ReleaseSession();

                    var errorMessage = new StringBuilder();

                    // Builds the text of the exception and of each inner exception, each inner one
                    // after an "Inner exception:" prefix.
                    for (var e1 = ex; e1 != null; e1 = e1.InnerException)
                    {
                        if (!ReferenceEquals(e1, ex))
                            errorMessage.Append(System.Environment.NewLine + "Inner exception: ");

                        errorMessage.Append(e1.ToString());
                    }

                    CodabixRuntimeLog.LogError("Codabix engine startup error: " + errorMessage);

                    // The service logger is disposed only after the startup error has been logged
                    // through it.
                    _CodabixRuntimeLogger.Dispose();
                    _CodabixRuntimeLogger = null;

                    // Rethrows to the outer catch, which does the rest of the cleanup.
                    throw;
                }

                // The shutdown token source exists only once startup has succeeded.
                CancellationTokenSource = new CancellationTokenSource();

                var message = "Codabix engine runtime started.";
                CodabixRuntimeLog.LogWarning(message);

                serviceLogCallback?.Invoke(message, CodabixRuntimeLogCategory.Information);
            }
            catch
            {
                // Runs for any startup failure, including the lock file being in use or the
                // license object missing. It returns the engine to Disposed.
                SetState(CodabixEngineStatus.Disposed);

                CodabixPasswordSecurity.Instance = null;

                CodabixSigning.Instance = null;
                
                DisposeOfLockFile();

                // Releasing the semaphore makes the reconnect thread's next Wait succeed, and Join
                // waits for its current round to finish before disposing.
                if (_ReconnectResourcesThread != null)
                {
                    _ReconnectResourcesSemaphore.Release();

                    _ReconnectResourcesThread.Join();

                    _ReconnectResourcesSemaphore.Dispose();

                    _ReconnectResourcesThread = null;

                    _ReconnectResourcesSemaphore = null;
                }

                // Locking the list keeps the reconnect thread from adding to it while its
                // resources are disposed.
                if (_CodabixWindowsNetworkResource != null)
                {
                    lock (_CodabixWindowsNetworkResource)
                    {
                        foreach (var p in _CodabixWindowsNetworkResource)
                            p.Dispose();
                    }

                    _CodabixWindowsNetworkResource = null;
                }

                // Signals and joins the background threads started at the beginning of
                // StartEngine.
                ReleaseCommunicationThreads();

                // The unhandled exception lambda captured this parameter, so setting it to null
                // also clears the callback that closure sees.
                serviceLogCallback = null;

                throw;
            }

            // Started is set only after both try blocks have finished without an exception.
            SetState(CodabixEngineStatus.Started);

            return shouldResetLicenseFile;
        }

        /// <summary>
        /// Stops the codabix runtime.
        /// </summary>
        /// <param name="serviceLogCallback">
        /// The log callback which should be used by the codabix engine to notify about
        /// the codabix engine health status.
        /// </param>
        /// <param name="updateStatusCallback">
        /// If set, a status callback which will be invoked periodically while the engine is stopping.
        /// </param>
        /// <exception cref="InvalidOperationException"></exception>
        public static void StopEngine(
            Action<string, CodabixRuntimeLogCategory> serviceLogCallback = null,
            Action<string> updateStatusCallback = null)
        {
            // Stopping an engine that is not running does nothing.
            if (GetState() == CodabixEngineStatus.Disposed)
                return;

            // Starting and Stopping states are rejected, so stop cannot overlap a start or another
            // stop.
            if (GetState() != CodabixEngineStatus.Started)
                throw new InvalidOperationException();

            SetState(CodabixEngineStatus.Stopping);

            var message = "Codabix engine runtime stopping.";
            CodabixRuntimeLog.LogWarning(message);

            if (serviceLogCallback != null)
                serviceLogCallback(message, CodabixRuntimeLogCategory.Information);

            // Clears the script manager flag before anything is torn down.
            UseCodabixScriptManager = false;
            Thread.MemoryBarrier();

            // Cancels the token handed out by GetShutdownToken, so work that watches it can stop
            // before the services shut down.
            CancellationTokenSourceExtensions.CancelAndIgnoreAggregateException(CancellationTokenSource);

            // Configuration handlers are stopped before the scheduler and the service host.
            ConfigurationHandler.StopAll();

            try
            {
                if (updateStatusCallback != null)
                    updateStatusCallback("Stopping entity task factory...");

                // The entity scheduler stops before the services. It is disposed only in the
                // finally block.
                CodabixEntityTaskScheduler.Scheduler.Stop();

                // Services stop with the status callback, which can report their shutdown
                // progress.
                _CodabixEngineProviderServices.Stop(updateStatusCallback);

                ConfigurationHandler.ReleaseSession();

                if (updateStatusCallback != null)
                    updateStatusCallback("Releasing database lock...");

                // From here on, the order undoes StartEngine: status logger, timeout manager,
                // exception handlers, service logger, security instances, lock file.
                CodabixEntityStatus.CodabixEntityStatusLogger.Dispose();

                CodabixEntityStatus.CodabixEntityStatusLogger = null;

                _TimeoutManager.Stop(null);

                _TimeoutManager = null;

                AppDomain.CurrentDomain.UnhandledException -=
                    _UnhandledExceptionEventListener;

                AppDomain.CurrentDomain.FirstChanceException -=
                    _FirstChanceExceptionEventListener;

                message = "Codabix engine runtime stopped.";
                CodabixRuntimeLog.LogWarning(message);

                if (serviceLogCallback != null)
                    serviceLogCallback(message, CodabixRuntimeLogCategory.Information);

                // The logger is disposed only after the final "stopped" message has been written
                // through it.
                _CodabixRuntimeLogger.Dispose();

                _CodabixRuntimeLogger = null;

                CodabixPasswordSecurity.Instance = null;
                
                CodabixSigning.Instance = null;

                // Releases the project lock; the finally block calls it again, which does nothing
                // once the stream is null.
                DisposeOfLockFile();
            }
            finally
            {
                // Runs even when a step above threw, so the engine always ends up Disposed and the
                // background threads are joined.
                SetState(CodabixEngineStatus.Disposed);

                DisposeOfLockFile();

                // Disposes the service logger only when the try block threw before reaching its
                // own dispose.
                _CodabixRuntimeLogger?.Dispose();

                _CodabixRuntimeLogger = null;

                CancellationTokenSource.Dispose();

                CodabixEntityTaskScheduler.Scheduler.Dispose();

                CodabixEntityTaskScheduler.Scheduler = null;

                // Stops the reconnect thread the same way as the failed start path does.
                if (_ReconnectResourcesThread != null)
                {
                    _ReconnectResourcesSemaphore.Release();

                    _ReconnectResourcesThread.Join();

                    _ReconnectResourcesSemaphore.Dispose();

                    _ReconnectResourcesThread = null;

                    _ReconnectResourcesSemaphore = null;
                }

                // Locked against the reconnect thread; that thread has already been joined above,
                // so no new resources can arrive.
                lock (_CodabixWindowsNetworkResource)
                {
                    foreach (var v in _CodabixWindowsNetworkResource)
                        v.Dispose();
                }

                _CodabixWindowsNetworkResource = null;

                // Background threads are released last, after everything that might still log
                // through them.
                ReleaseCommunicationThreads();
            }
        }

        /// <summary>
        /// Returns the path to the directory where plugin downloads are stored.
        /// </summary>
        /// <returns></returns>
        public static string GetPluginStoreDirectory()
        {
            // The plugin store sits under the install directory. The plugins folder passed to
            // HistoryServiceCatalog sits under the project directory.
            return Path.Combine(CodabixAccessSecurity.CodabixInstallDirectory, "plugins");
        }

        /// <summary>
        /// Executes database initialization and migration scripts if enabled without starting the
        /// runtime. Both the project and the database must not be in use.
        /// </summary>
        /// <param name="initializeDatabase">
        /// If true, the initialization script will be executed before the databases are searched.
        /// </param>
        /// <param name="upgradeDatabase">
        /// If true, the migration scripts will be executed before the databases are searched.
        /// </param>
        /// <param name="updateStatusCallback">
        /// If set, a status callback which will be invoked periodically.
        /// </param>
        /// <returns>
        /// The result of the database initialization and upgrade.
        /// </returns>
        public static bool InitializeAndUpgradeBackEndDatabase(
            bool initializeDatabase = true,
            bool upgradeDatabase = true,
            Action<string> updateStatusCallback =
                null)
        {
            // Runs only while the engine is stopped, holding the project lock file for the whole
            // upgrade.
            if (GetState() != CodabixEngineStatus.Disposed)
                throw new InvalidOperationException();

            GC.KeepAlive(CodabixProjectSettings.Instance);

            // Throws ArgumentException if another process already holds the project directory.
            CreateLockFile(CodabixProjectSettings.InstanceProjectDirectory);

            try
            {
                var createNewDatabase =
                    Database.UpgradeProjectDatabases(initializeDatabase, upgradeDatabase,
                        updateStatusCallback);

                return createNewDatabase;
            }
            finally
            {
                // The lock is released whether the upgrade succeeds or throws.
                DisposeOfLockFile();
            }
        }

        /// <summary>
        /// Resets the administrator password. Used for account recovery.
        /// </summary>
        /// <param name="password">
        /// The new password.
        /// </param>
        public static void ResetAdminPassword(string password)
        {
            // A new salt is made for each reset, and the hash is computed from the password and
            // that salt.
            var passwordSalt = ByteOrderMarks.CreatePasswordSalt();

            var passwordHash = ByteOrderMarks.CreatePasswordHash(
                password, passwordSalt);

            ResetAdminPassword(passwordSalt, passwordHash);
        }

        /// <summary>
        /// Resets the administrator password. Used for account recovery.
        /// </summary>
        /// <param name="passwordSalt">
        /// The password salt to set.
        /// </param>
        /// <param name="passwordHash">
        /// The password hash to set.
        /// </param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void ResetAdminPassword(byte[] passwordSalt, byte[] passwordHash)
        {
            // Both arrays are checked for null before any database connection is opened.
            Guard.DenyNull(passwordHash, "passwordHash", false);

            Guard.DenyNull(passwordSalt, "passwordSalt", false);

            GC.KeepAlive(CodabixProjectSettings.Instance);

            // The update runs in a transaction that is rolled back on any failure and then
            // rethrown.
            using (var conn = Database.OpenDbConnection(DatabaseKind.Main, false, false, false))
            using (var t = conn.BeginTransactionExt())
            {
                try
                {
                    using (var c = conn.CreateCommand())
                    {
                        c.Transaction = t;

                        // Overwrites the password and salt of the user row whose uIndex is 1.
                        c.SetCommandTextExt("UPDATE tUser SET uLoginPassword = @password, " +
                                            "uLoginSalt = @salt WHERE uIndex = 1");

                        c.AddParameterExt("@password", passwordHash);
                        c.AddParameterExt("@salt", passwordSalt);

                        c.ExecuteNonQuery();

                        c.Parameters.Clear();
                    }

                    t.Commit();
                }
                catch
                {
                    t.RollbackIgnoreException();

                    throw;
                }
            }
        }

        /// <summary>
        /// Resets some or all security keys on the next start. Only works if the codabix engine is not started.
        /// </summary>
        /// <param name="resetSettingsPasswordKey">
        /// Internal command line operation only
        /// </param>
        /// <param name="resetDatabaseSecurityKeys">
        /// Internal command line operation only
        /// </param>
        public static void ResetSecurityKeys(bool resetSettingsPasswordKey, bool resetDatabaseSecurityKeys)
        {
            // Evaluates the project settings first, so database and directory access use loaded
            // settings.
            GC.KeepAlive(CodabixProjectSettings.Instance);

            if (resetDatabaseSecurityKeys)
            {
                using (var conn = Database.OpenDbConnection(DatabaseKind.Main, false, false, false))
                using (var c = conn.CreateCommand())
                {
                    // Joins the key ids 1 and 2 with a separator taken from the string table, to
                    // go into the delete command.
                    var keyIds = 1.ToInvariantString() + StringTable.GetString2(-1202386014) + 2.ToInvariantString();

                    c.SetCommandTextExt(StringTable.GetString2(-1202356972) + keyIds +
                                        StringTable.GetString2(-1202378697));

                    c.ExecuteNonQuery();
                }
            }

            // Removes the settings password key from the project directory.
            if (resetSettingsPasswordKey)
                CodabixPasswordSecurity.DeleteFromDirectory(CodabixProjectSettings.InstanceProjectDirectory);
        }

        /// <summary>
        /// Clears the historization database of all historization values.
        /// </summary>
        public static void ClearHistoryValues()
        {
            CodabixProjectSettings projectSettings = CodabixProjectSettings.Instance;

            GC.KeepAlive(projectSettings);

            // Clears the history database in one transaction; any failure rolls it back and
            // rethrows.
            using (var conn = Database.OpenDbConnection(DatabaseKind.History, false, false, false))
            using (var t = conn.BeginTransactionExt())
            {
                try
                {
                    using (var c = conn.CreateCommand())
                    {
                        c.Transaction = t;

                        // In per-node mode every per-node table is cleared; otherwise the single
                        // HistoryValues table is cleared.
                        if (projectSettings.HistoryValueMode == CodabixHistoryValueMode.PerNode)
                        {
                            // ToArray finishes the table enumeration, which uses c, before c is
                            // reused for each clearing command.
                            foreach (var id in Database.EnumeratePerNodeHistoryValueTables(c, null).ToArray())
                                ExecuteIdentifierCommand(c, Database.PerNodeHistoryValueTablePrefix + id.ToInvariantString());
                        }
                        else
                            ExecuteIdentifierCommand(c, "HistoryValues");
                    }

                    t.Commit();
                }
                catch
                {
                    t.RollbackIgnoreException();

                    throw;
                }
            }
        }

        /// <summary>
        /// Creates a service lock file. To be used while the codabix engine is not running.
        /// <paramref name="projectDirectory"/> or any files in that directory must not be modified while
        /// the lock is held.
        /// </summary>
        /// <param name="projectDirectory"></param>
        /// <exception cref="ArgumentException"></exception>
        public static void CreateLockFile(string projectDirectory)
        {
            // The lock file is "~lock" directly inside the project directory.
            var file = Path.Combine(projectDirectory, "~lock");

            try
            {
                // FileShare.None makes a second open fail with IOException while this stream stays
                // open.
                var lockStream = File.Open(
                    file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

                LockFileStream = lockStream;
            }
            catch (IOException ex)
            {
                // An open failure is reported as the project directory being in use, with the
                // IOException as the inner exception.
                throw new ArgumentException("Project directory is in use.", ex);
            }

            try
            {
                // Tries to mark the file hidden; a failure to set the attribute does not undo the
                // lock.
                File.SetAttributes(file, File.GetAttributes(file) | FileAttributes.Hidden);
            }
            catch (Exception e) when (e.CanCatch())
            {
            }
        }

        /// <summary>
        /// Disposes of the codabix engine lock file handle. Has no effect if no
        /// codabix engine lock file is held by the codabix runtime.
        /// </summary>
        public static void DisposeOfLockFile()
        {
            if (LockFileStream != null)
            {
                // The name is read before disposing, because the file is deleted by that name
                // afterwards.
                var name = LockFileStream.Name;

                try
                {
                    LockFileStream.Dispose();

                    // Deletion failures are ignored; the handle has already been released by then.
                    File.Delete(name);
                }
                catch (Exception e) when (e.CanCatch())
                {
                }

                // The field is cleared even when closing or deleting failed, so a second call does
                // nothing.
                LockFileStream = null;
            }
        }

        /// <summary>
        /// Checks that the internal licence is valid.
        /// </summary>
        public static void TestLicense()
        {
            try
            {
                // Any exception other than CodabixEngineLicenseException passes through without
                // being reported.
                lock (_licenseSyncRoot)
                {
                    _CodabixLicenseObject.TestLicense();
                }
            }
            catch (CodabixEngineLicenseException exception)
            {
                // Only the first thread that changes the flag from 0 to 1 logs the error. Later
                // failures are rethrown without logging until the license code is set again.
                if (Interlocked.Exchange(ref _LicenseExceptionReported, 1) == 0)
                {
                    var message = "LICENSE ERROR: " + exception.Message;

                    CodabixRuntimeLog.LogError(message);

                    CodabixRuntimeLogAction?.Invoke(message, CodabixRuntimeLogCategory.Critical);
                }

                // The license exception is always rethrown to the caller, whether or not it was
                // reported.
                throw;
            }
        }

        private static void AdjustEnvironmentDirectories(string projectDirectory)
        {
            // Sets process-wide variables for the install, project and startup directories; the
            // startup directory is the project directory.
            System.Environment.SetEnvironmentVariable("CODABIX_INSTALL_DIRECTORY",
                CodabixAccessSecurity.CodabixInstallDirectory);

            System.Environment.SetEnvironmentVariable("CODABIX_PROJECT_DIRECTORY",
                projectDirectory);

            System.Environment.SetEnvironmentVariable("CODABIX_STARTUP_DIRECTORY",
                projectDirectory);

            // the names the settings use as %CodabixProjectDir% and %CodabixInstallDir%
            System.Environment.SetEnvironmentVariable(Codabix.Environment.CodabixEnvironmentVariables.ProjectDirectory, projectDirectory);
            System.Environment.SetEnvironmentVariable(Codabix.Environment.CodabixEnvironmentVariables.InstallDirectory,
                CodabixAccessSecurity.CodabixInstallDirectory);
        }

        private static void ReleaseCommunicationThreads()
        {
            // Releases the semaphore int.MaxValue times, so every pending and later Wait succeeds
            // and each background loop ends.
            RuntimeLogSemaphore?.Release(int.MaxValue);
            // Each thread is joined before the semaphore is disposed, so no thread is still
            // waiting on a disposed semaphore.
            RuntimeLogs?.Join();
            RuntimeLogs = null;

            LicenseChecker?.Join();
            LicenseChecker = null;

            ThreadPoolMonitor?.Join();
            ThreadPoolMonitor = null;

            GarbageCollectionThread?.Join();
            GarbageCollectionThread = null;

            RuntimeLogSemaphore?.Dispose();
            RuntimeLogSemaphore = null;
        }

        private static ICodabixEngineHttpHandler CreateCodabixEngineHttpHandler(ICodabixEngineHttpContext httpContext)
        {
            // Paths are compared exactly and case-sensitively. "/api", "/api/" and "/api/service"
            // go to the engine handler, and "/syncer" goes to the backup handler.
            var path = httpContext.Request.Path;
            bool isManager = false;

            if (path == "/api" || (path == "/api/" || path == "/api/service"))
                return new EngineHttpHandler();

            if (path == "/syncer")
                return new ConfigurationHandler.BackupHandler();
            
            // Paths outside "/api/listener/" and "/api/manager/" get null, and the caller passes
            // them to the fallback route handler.
            if (!path.StartsWith("/api/listener/", StringComparison.Ordinal))
            {
                if (!path.StartsWith("/api/manager/", StringComparison.Ordinal))
                    return null;

                isManager = true;
            }

            var subdirectory = isManager ? "/api/manager/" : "/api/listener/";

            // The rest of the path names the route. For "/api/manager/status" the handler name is
            // "status", routed as a Manager route.
            var handlerName = path.Substring(subdirectory.Length);

            ICodabixHttpRouteContext routeContext = new RouteHttpContext(httpContext, new RouteHttpRequest(httpContext.Request, handlerName), httpContext.Response);

            // The route context wraps the request with the handler name as its path, while the
            // original response is kept.
            return HttpRouteRegistry.GetInstance().CreateRouteHandler(routeContext,
                isManager ? CodabixHttpRouteType.Manager : CodabixHttpRouteType.Listener);
        }

        private static string CreateRuntimeMessage(bool toPlugin)
        {
            // Project, edition, OS, runtime, platform, runtime identifier and machine name; the
            // named instance is included only when it is set.
            var entries = new List<(string, string)>
            {
                ("Project", CodabixProjectSettings.Instance.ProjectName)
            };

            if (CodabixNamedInstance.InstanceName != null)
                entries.Add(("Named Instance", CodabixNamedInstance.InstanceName));

            entries.Add(("Edition", StringTable.GetString2(-1202356475)));

            entries.Add(("OS Platform", CodabixOSEnvironment.FormattedOSVersion));

            entries.Add((".NET Framework", RuntimeInformation.FrameworkDescription));

            entries.Add(("Server Edition", Commons.GetPlatformDescription()));

            entries.Add(("Architecture", RuntimeInformation.RuntimeIdentifier));

            entries.Add(("Network ID", System.Environment.MachineName));

            // Joins the table strings, the logging mode phrase and the aligned diagnostics block
            // into one banner.
            return StringTable.GetString2(-1202386006)
                   + StringTable.GetString2(-1202356231)
                   + StringTable.GetString2(-1202356344)
                   + (toPlugin ? "logging through callbacks" : "logging to service log")
                   + StringTable.GetString2(-1202356299)
                   + FormatDiagnostics(entries.ToArray());
        }

        /// <summary>
        /// Every 10 seconds it queues a work item to the thread pool and waits up to 50 seconds for
        /// state.semaphore. If no release arrives in time, it throws on this thread.
        /// </summary>
        private static void RunThreadPoolMonitorThread(SemaphoreSlim semaphore)
        {
            var state = new WaitState();
            state.semaphore = new SemaphoreSlim(0);

            try
            {
                state.lockObject = new object();

                try
                {
                    WaitCallback callback = state.Signal;

                    do
                    {
                        // A successful wait on the shared shutdown semaphore ends the monitor
                        // without an error.
                        if (semaphore.Wait(10000))
                            return;

                        // The queued callback is state.Signal, and its state argument is null.
                        ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                    }
                    while (state.semaphore.Wait(50000));

                    // Reached only when state.semaphore was not released within 50 seconds; the
                    // exception leaves this dedicated thread unhandled.
                    throw new Exception(StringTable.GetString2(-1202356290));
                }
                finally
                {
                    // Taking and releasing lockObject blocks until any thread holding it has let
                    // go, before the semaphore is disposed.
                    lock (state.lockObject)
                    {
                    }
                }
            }
            finally
            {
                state.semaphore.Dispose();
            }
        }

        /// <summary>
        /// Logs once an hour until shutdown. Each deadline is a multiple of an hour measured from
        /// the start of the stopwatch.
        /// </summary>
        private static void RunRuntimeLogsThread(SemaphoreSlim semaphore)
        {
            var nextHourlyRuntimeLog = Stopwatch.StartNew();

            var milliseconds = nextHourlyRuntimeLog.ElapsedMilliseconds;

            while (true)
            {
                // Deadlines are added up instead of measured from now, so time spent logging does
                // not push later entries back. The second wait ends at 7,200,000 ms, even if the
                // first log took 5 ms.
                milliseconds += 1000 * 3600;

                // Math.Max turns a deadline that has already passed into a zero wait.
                if (semaphore.Wait(Math.Max(0, (int)(milliseconds - nextHourlyRuntimeLog.ElapsedMilliseconds))))
                    break;

                CodabixRuntimeLog.LogInfo("Codabix engine logger periodic event is " +
                                          nextHourlyRuntimeLog.Elapsed.ToString() + ".");
            }
        }

        /// <summary>
        /// A separate LicenseManager instance is seeded from the shared license code and reloads it
        /// every 10 seconds until shutdown.
        /// </summary>
        private static void RunCheckLicenseThread(SemaphoreSlim semaphore)
        {
            var licenseObject = new LicenseManager(false);

            ValueTuple<string, bool> tuple = LicenseCodeValue;

            string licenseCode = tuple.Item1;
            
            var storedCode = tuple.Item2;

            if (licenseCode != null)
                licenseObject.SetLicenseCode(licenseCode, storedCode);

            while (true)
            {
                // A successful wait means shutdown; a timeout starts the next reload.
                if (semaphore.Wait(10 * 1000))
                    break;

                string valueBefore = licenseObject.GetLicenseCode().Value;
                
                try
                {
                    // When loading fails the code is reset. A value that changed either way is
                    // published through LicenseCodeValue, which also re-arms error reporting.
                    if (licenseObject.GetLicenseCode().Load() == false)
                        licenseObject.GetLicenseCode().Reset();

                    if (licenseObject.GetLicenseCode().Value != valueBefore)
                        LicenseCodeValue = new ValueTuple<string, bool>(
                            licenseObject.GetLicenseCode().Value,
                            licenseObject.GetLicenseCode().ValueIsStored);
                }
                catch (Exception e) when (e.CanCatch())
                {
                }
            }
        }

        /// <summary>
        /// Runs a full GC.Collect every 60 seconds until shutdown; it is started only when
        /// ForceGarbageCollection is set.
        /// </summary>
        private static void RunGarbageCollectionThread(SemaphoreSlim semaphore)
        {
            while (true)
            {
                if (semaphore.Wait(1000 * 60))
                    break;

                GC.Collect();

                CodabixRuntimeLog.LogDebug("System memory management routine executed.");
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args,
            Action<string, CodabixRuntimeLogCategory> runtimeLogAction)
        {
            // ExceptionObject may be a non-Exception object; then only the FailFast message
            // without details is produced.
            var exception = args.ExceptionObject as Exception;

            if (exception != null)
                ReportExceptionToLog(exception);

            if (runtimeLogAction != null)
                runtimeLogAction("CodabixEngine process FailFast:" +
                                 (exception == null ? string.Empty : exception.ToString()),
                    CodabixRuntimeLogCategory.Critical);

            var message = "CodabixEngine process FailFast:" + (exception == null ? string.Empty : exception.ToString());

            // FailFast ends the process right after the log write and the callback, without
            // running further cleanup.
            System.Environment.FailFast(message, exception);
        }

        private static void OnFirstChanceException(object sender, FirstChanceExceptionEventArgs args)
        {
            // Only OutOfMemoryException instances get the CanCatch call; all other first-chance
            // exceptions are ignored.
            if (args.Exception is OutOfMemoryException)
                args.Exception.CanCatch();
        }

        private static void ReportExceptionToLog(Exception ex)
        {
            // LogAndWait is used so the entry is written before the FailFast that follows in
            // OnUnhandledException.
            _CodabixRuntimeLogger?.LogAndWait(CodabixRuntimeLogCategory.Critical,
                "Unhandled exception occured in service process: " + ex.ToString(), null);
        }

        /// <summary>
        /// Retries the failed mounts every 30 seconds. It exits when all of them have succeeded or
        /// when the semaphore is released.
        /// </summary>
        private static void ReconnectResources(SemaphoreSlim semaphore, List<CodabixWindowsNetworkResource> results,
            List<CodabixFileAccessPermission> failedReconnectAttemps)
        {
            while (true)
            {
                // The count check comes before the wait, so the thread ends at once when no
                // retries are left.
                if (failedReconnectAttemps.Count == 0 || semaphore.Wait(1000 * 30))
                    break;

                // Walking backwards lets RemoveAt(i) take out an entry without shifting entries
                // that have not been visited yet.
                for (var i = failedReconnectAttemps.Count - 1; i >= 0; i--)
                {
                    var f = failedReconnectAttemps[i];

                    string drive = null;

                    if (f.NetworkConnectionDrive.Length > 0)
                        drive = f.NetworkConnectionDrive + Path.VolumeSeparatorChar;

                    CodabixWindowsNetworkResource result = null;
                    try
                    {
                        result = CreateNetworkResource(f, drive);
                    }
                    catch (Exception e) when (e.CanCatch())
                    {
                    }

                    if (result != null)
                    {
                        // results is the list StartEngine and StopEngine lock before disposing, so
                        // additions cannot overlap disposal.
                        lock (results)
                        {
                            results.Add(result);

                            failedReconnectAttemps.RemoveAt(i);
                        }
                        
                        CodabixRuntimeLog.LogInfo($"Filesystem reconntection reestablished on " +
                                                  $"\"{f.Path}\"{(drive == null ? string.Empty : " (" + drive + ")")}.");
                    }
                }
            }
        }

        private static CodabixWindowsNetworkResource CreateNetworkResource(CodabixFileAccessPermission a,
            string connectionDrive)
        {
            // The configured path is made absolute before it is mounted.
            var shareAccess = Path.GetFullPath(a.Path);

            var username = a.FileCredential?.UserName;

            if (username != null)
            {
                // When a domain is set, it is put before the user name with a separator taken from
                // the string table.
                if (string.IsNullOrEmpty(a.FileCredential?.Domain) == false)
                    username = a.FileCredential.Domain + StringTable.GetString2(-1202372270) + username;
            }

            var networkResources =
                new CodabixWindowsNetworkResource(shareAccess, username,
                    a.FileCredential?.Password, connectionDrive);

            // Open may throw. Both callers catch the exception and keep the permission for a
            // retry.
            networkResources.Open();

            return networkResources;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="table"></param>
        internal static void ExecuteIdentifierCommand(this DbCommand c, string table)
        {
            // MySQL and SQL Server tables are truncated; other databases delete all rows. The
            // table name is quoted either way.
            if (c.IsMySqlCommand() || c.IsMsSqlCommand())
            {
                c.CommandText = "TRUNCATE TABLE " + Database.QuoteIdentifier(table,
                    Database.IdentifierQuoteChar.Default) + ";";
            }
            else
                c.CommandText = "DELETE FROM " + Database.QuoteIdentifier(table,
                    Database.IdentifierQuoteChar.Default) + ";";

            c.ExecuteNonQuery();
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        internal static string FormatDiagnostics(ValueTuple<string, string>[] keyValues)
        {
            // Formats each key and value on its own line, indented by two spaces, with the values
            // lined up in one column.
            var b = new StringBuilder();

            int maxKeyLength = 0;

            // The longest key sets the column width.
            for (int i = 0; i < keyValues.Length; i++)
                maxKeyLength = Math.Max(maxKeyLength, keyValues[i].Item1.Length);

            for (int i = 0; i < keyValues.Length; i++)
            {
                b.Append(System.Environment.NewLine);

                // Pads each key to the longest key length plus two. With "Project" (7) and
                // "Network ID" (10), "Project" gets 5 spaces and "Network ID" gets 2.
                string makeup = new string(' ', Math.Max(0, (maxKeyLength + 2) - keyValues[i].Item1.Length));

                // A null value prints as empty, and control characters in values are sanitized.
                b.Append("  " + keyValues[i].Item1 + makeup + Commons.SanitizeControlCharacters(keyValues[i].Item2 ?? string.Empty));
            }

            return b.ToString();
        }

        private sealed partial class WaitState
        {
            /// <summary>
            /// Shared by the thread pool monitor and its queued Signal callback: the lock object
            /// and the semaphore the monitor waits on.
            /// </summary>
            public object lockObject;
            public SemaphoreSlim semaphore;
        }

        /// <summary>
        /// Its static constructor only refers to the OpcServer type.
        /// </summary>
        private static class OpcServerPin
        {
            static OpcServerPin()
            {
                GC.KeepAlive(typeof(OpcServer));
            }
        }
    }
}
