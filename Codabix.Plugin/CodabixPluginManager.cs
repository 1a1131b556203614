/*
 * Discovers plugin assemblies in a store directory and on the command line, loads each into its
 * own load context, and runs their life cycle as one static registry. Start walks the store,
 * filters by assembly name, sorts the hosts, initializes them, raises PluginLoaded, then runs
 * post-initialize hooks and starts a background loop that schedules delivery of pending plugin
 * events every 30 seconds. Plugins can also request delivery through a handler that keeps at most
 * one pending request per host. Stop undoes a successful Start: it ends the loop, unloads
 * segregated plugins, waits for outstanding requests, unloads the rest and disposes the hosts.
 */
namespace Codabix.Plugin;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;
using Codabix.Threading;
using Lorvirix;
using Lorvirix.Licensing;
using Codabix.Environment;
using Codabix.LicenseModel;

/// <summary>
/// Represents the central type for plugin management.
/// </summary>
public static class CodabixPluginManager {
    /// <summary>
    /// Serves the command line argument prefix that must be used to specify the assembly names of the plugins to be loaded.
    /// </summary>
    public const string PluginListCommandLineArgumentPrefix = "--plugins";

    #region definitions

    /// <summary>
    /// Per-plugin state kept next to its host: whether it counts as segregated (set during
    /// discovery), the handler subscribed to the host's PluginDataProviderClient event, and whether
    /// post-initialization succeeded.
    /// </summary>
    private sealed class PluginInfo {
        private readonly PluginHost host;
        private bool segregated;
        /// <summary>
        /// The exact delegate instance added to the host, kept so that unloadPlugin can remove the
        /// same instance later.
        /// </summary>
        private EventHandler pluginDataProviderClient;
        /// <summary>
        /// Set only after the post-initialize callback returned without throwing; unloadPlugin
        /// invokes the pre-unload callback only while this is true.
        /// </summary>
        private bool enabled;

        public PluginInfo(PluginHost host) {
            Guard.DenyNull(host, nameof(host));
            this.host = host;
        }

        public PluginHost Host {
            get {
                return host;
            }
        }

        public bool Segregated {
            get {
                return segregated;
            }
            set {
                segregated = value;
            }
        }

        public EventHandler PluginDataProviderClient {
            get {
                return pluginDataProviderClient;
            }
            set {
                pluginDataProviderClient = value;
            }
        }

        public bool Enabled {
            get {
                return enabled;
            }
            set {
                enabled = value;
            }
        }
    }

    #endregion

    #region fields

    /// <summary>
    /// Never assigned in the static constructor, so it keeps its default; it picks between the
    /// shared load cache and a fresh load context with no caching.
    /// </summary>
    private static readonly bool predefined;

    /// <summary>
    /// Load results keyed by full file path, holding either the loaded assembly or the exception
    /// from loading it, so a path is loaded at most once per process and later attempts reuse the
    /// outcome.
    /// </summary>
    private static readonly Dictionary<string, (Assembly Assembly, Exception Exception)> predefinedAssemblies;
    private static readonly object predefinedAssembliesLock;

    /// <summary>
    /// Plugins in initialization order; null before Start, after a failed Start and after Stop.
    /// </summary>
    private static List<PluginInfo> plugins;
    /// <summary>
    /// Shared by every post-initialize handler both as the set of hosts with a delivery already
    /// scheduled and as the lock guarding that set.
    /// </summary>
    private static List<PluginHost> pluginHosts;

    private static Task notificationTask;
    /// <summary>
    /// Released only by Stop; the notification loop ends when its wait succeeds instead of timing
    /// out.
    /// </summary>
    private static SemaphoreSlim notificationSignal;

    /// <summary>
    /// Set only at the very end of a successful Start, so a Start that throws leaves it false and
    /// can be retried.
    /// </summary>
    private static bool running;

    private static Action waitForOutstandingRequestsCallback;

    private static volatile Func<string, Func<bool, LicenseCodeParameters>, LicenseCodeData?> pluginLicenseCodeDataProvider;
    private static volatile ICodabixServiceProvider serviceProvider;

    #region events

    private static EventHandler<CodabixPluginHostEventArgs> pluginLoaded;
    /// <summary>
    /// Occurs when a plugin has been loaded.
    /// </summary>
    public static event EventHandler<CodabixPluginHostEventArgs> PluginLoaded {
        add {
            // Lock-free subscription: take a snapshot, build the combined delegate, and retry if
            // another thread replaced the field between the read and the compare-exchange.
            EventHandler<CodabixPluginHostEventArgs> comparand;
            EventHandler<CodabixPluginHostEventArgs> newValue;

            do {
                comparand = pluginLoaded;
                newValue = (EventHandler<CodabixPluginHostEventArgs>)Delegate.Combine(comparand, value);
            } while (comparand != Interlocked.CompareExchange(ref pluginLoaded, newValue, comparand));
        }
        remove {
            EventHandler<CodabixPluginHostEventArgs> comparand;
            EventHandler<CodabixPluginHostEventArgs> newValue;

            // Same compare-exchange retry loop as add, so concurrent removals never lose an
            // update.
            do {
                comparand = pluginLoaded;
                newValue = (EventHandler<CodabixPluginHostEventArgs>)Delegate.Remove(comparand, value);
            } while (comparand != Interlocked.CompareExchange(ref pluginLoaded, newValue, comparand));
        }
    }

    #endregion

    #endregion

    /// <summary>
    /// The load cache and its lock are created only while predefined is false; createPluginInfo
    /// locks on the lock object on every call.
    /// </summary>
    static CodabixPluginManager() {
        if (!predefined) {
            predefinedAssemblies = new Dictionary<string, (Assembly Assembly, Exception Exception)>();
            predefinedAssembliesLock = new object();
        }
    }

    #region properties

    /// <summary>
    /// Gets or sets the service provider to be made available to the plugins at initialization.
    /// </summary>
    public static ICodabixServiceProvider ServiceProvider {
       get {
            return serviceProvider;
       }
       set {
            serviceProvider = value;
       }
    }

    #endregion

    #region methods

    /// <summary>
    /// Returns the providers of the specified type offered by all loaded plugins using deferred execution.
    /// </summary>
    /// <typeparam name="T">Type of the objects to return.</typeparam>
    public static IEnumerable<T> GetProviders<T>() {
        // Because the method is an iterator, plugins is read when enumeration starts, not when
        // GetProviders is called; while no plugins are loaded the sequence is empty. Providers
        // come host by host in initialization order.
        foreach (var item in plugins ?? Enumerable.Empty<PluginInfo>()) {
            foreach (var provider in item.Host.GetProviders<T>()) {
                yield return provider;
            }
        }
    }

    /// <summary>
    /// Returns the first plugin host that owns an assembly that contains the type <typeparamref name="T"/> that is currently loaded.
    /// </summary>
    /// <typeparam name="T">Type located in the assembly to return the plugin host for.</typeparam>
    /// <returns>The plugin host <typeparamref name="T"/> belongs to using an existing assembly, or <c>null</c> if no loaded plugin host could be found.</returns>
    public static ICodabixPluginHost HostOf<T>() {
        return HostOf(typeof(T));
    }

    /// <summary>
    /// Returns the first plugin host that owns an assembly that contains the specified type that is currently loaded.
    /// </summary>
    /// <param name="type">Type located in the assembly to return the plugin host for.</param>
    /// <returns>The plugin host <paramref name="type"/> belongs to using an existing assembly, or <c>null</c> if no loaded plugin host could be found.</returns>
    public static ICodabixPluginHost HostOf(Type type) {
        Guard.DenyNull(type, nameof(type));

        return HostOf(type.Assembly);
    }

    /// <summary>
    /// Returns the first plugin host that owns the specified assembly that is currently loaded.
    /// </summary>
    /// <param name="assembly">Assembly to return the plugin host for.</param>
    /// <returns>The plugin host <paramref name="assembly"/> belongs to, or <c>null</c> if no loaded plugin host could be found.</returns>
    public static ICodabixPluginHost HostOf(Assembly assembly) {
        Guard.DenyNull(assembly, nameof(assembly));

        // Compares assembly references, so the same file loaded into another load context does not
        // match; the first match in initialization order is returned.
        foreach (var item in plugins) {
            var host = item.Host;

            if (host.ContainedAssembly == assembly) {
                return host;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first plugin host that owns the assembly the specified instance.
    /// </summary>
    /// <param name="instance">Instance to return the plugin host for.</param>
    /// <returns>The plugin host <paramref name="instance"/> belongs to, or <c>null</c> if no loaded plugin host could be found.</returns>
    public static ICodabixPluginHost HostOf(object instance) {
        Guard.DenyNull(instance, nameof(instance));

        return HostOf(instance.GetType());
    }

    #region AFTER HOSTING

    /// <summary>
    /// Loads and initializes plugins.
    /// </summary>
    /// <param name="pluginsStoreDirectory">Directory containing the plugins to be loaded.</param>
    /// <param name="pluginsDataDirectory">Directory the native library directories of the plugins are based on.</param>
    /// <param name="waitForOutstandingRequestsCallback">Callback to be invoked to wait for outstanding requests before the plugins will be stopped.</param>
    /// <param name="engineLicenseProductOptions">License product options of current license region or <c>null</c> (must be the same that was passed to <see cref="CodabixLicenseManager.GetProductOptions(string)"/> before).</param>
    /// <param name="engineLicenseIsInGracePeriod">License is in grace period.</param>
    /// <param name="pluginLicenseCodeDataProvider">Callback providing license code data.</param>
    /// <param name="updateStatusCallback">Callback that is called to update the plugin loading status.</param>
    /// <exception cref="PluginLoadException">A plugin failed to initialize.</exception>
    public static void Start(string pluginsStoreDirectory, string pluginsDataDirectory, Action waitForOutstandingRequestsCallback, CodabixProductOptions engineLicenseProductOptions, bool engineLicenseIsInGracePeriod, Func<string, Func<bool, LicenseCodeParameters>, LicenseCodeData?> pluginLicenseCodeDataProvider, Action<string> updateStatusCallback) {
        // Both directories are checked before the running test, so invalid arguments throw even
        // when already started.
        Guard.DenyNullOrEmpty(pluginsStoreDirectory, nameof(pluginsStoreDirectory));
        Guard.DenyNullOrEmpty(pluginsDataDirectory, nameof(pluginsDataDirectory));

        // A second Start while running is ignored and keeps the first callbacks and providers.
        if (running) {
            return;
        }

        CodabixPluginManager.waitForOutstandingRequestsCallback = waitForOutstandingRequestsCallback;
        CodabixPluginManager.pluginLicenseCodeDataProvider = pluginLicenseCodeDataProvider;

        // Fresh lists per run; pluginHosts must exist before the post-initialize hooks, which
        // capture it.
        plugins = new List<PluginInfo>();
        pluginHosts = new List<PluginHost>();

        try {
            CodabixRuntimeLog.LogDebug("Loading plugins from \"" + pluginsStoreDirectory + "\" ...");

            // InternalStart disposes its own hosts when it throws, so at that point plugins is
            // still empty and the cleanup below has nothing extra to dispose.
            var initializedPlugins = InternalStart(pluginsStoreDirectory, pluginsDataDirectory, engineLicenseProductOptions, engineLicenseIsInGracePeriod, updateStatusCallback, false);

            plugins.AddRange(initializedPlugins);

            CodabixRuntimeLog.LogDebug("All plugins successfully loaded.");

            InternalInvokePostInitializeHooks(updateStatusCallback);

            CodabixRuntimeLog.LogDebug("All plugins successfully completed post initialization hooks.");
        }
        catch (Exception x) when (x.CanCatch()) {
            // Reached when post-initialization or logging throws after plugins were added; the
            // hosts are disposed and the lists cleared so the manager returns to its not-started
            // state before rethrowing.
            foreach (var item in plugins) {
                item.Host.Dispose();
            }

            plugins = null;
            pluginHosts = null;

            throw;
        }

        // The loop starts only after every plugin is initialized and hooked, so a scheduled
        // delivery never sees a half-filled plugin list.
        notificationSignal = new SemaphoreSlim(0);

        notificationTask = CodabixTaskFactory.Start(() => notificationTaskDelegate(notificationSignal));

        running = true;
    }

    private static async Task notificationTaskDelegate(SemaphoreSlim notificationSignal) {
        // WaitAsync returns false on each 30000 ms timeout, which schedules one delivery pass; for
        // example after 90 seconds without Stop three passes have been scheduled. Release from
        // Stop makes it return true and ends the loop.
        while (!await notificationSignal.WaitAsync(30000)) {
            CodabixEntityTaskScheduler.Schedule(deliverPendingEvents);
        }
    }

    /// <summary>
    /// Stops all loaded plugins.
    /// </summary>
    /// <param name="updateStatusCallback">Callback that is called to update the plugin unloading status.</param>
    public static void Stop(Action<string> updateStatusCallback) { 
        if (!running) {
            return;
        }

        updateStatusCallback?.Invoke("Stopping plugins ...");

        // Wakes the loop, which then returns; waiting on the task afterwards blocks until it has
        // actually finished before both objects are disposed.
        notificationSignal.Release();

        notificationTask.GetAwaiter().GetResult();

        notificationTask.Dispose();
        notificationSignal.Dispose();

        notificationTask = null;
        notificationSignal = null;

        // Reverse order stops plugins in the opposite order of initialization. Segregated plugins
        // go first, before outstanding requests are awaited, and the others only after that wait.
        for (var i = plugins.Count - 1; i >= 0; --i) {
            var item = plugins[i];

            if (item.Segregated) {
                unloadPlugin(item, updateStatusCallback);
            }
        }

        waitForOutstandingRequestsCallback?.Invoke();

        for (var i = plugins.Count - 1; i >= 0; --i) {
            var item = plugins[i];

            if (!item.Segregated) {
                unloadPlugin(item, updateStatusCallback);
            }
        }

        // Every host is disposed, including those whose post-initialization failed and that were
        // therefore never given a pre-unload callback.
        foreach (var item in plugins) {
            item.Host.Dispose();
        }

        plugins = null;
        pluginHosts = null;

        running = false;
    }

    #endregion

    #endregion

    #region helpers

    /// <summary>
    /// Gets the encrypted license code data for the specified product option from the plugin license code data provider of the engine.
    /// </summary>
    internal static LicenseCodeData? GetLicenseCodeData(string productOption, Func<bool, LicenseCodeParameters> codeParametersProvider) {
        // Returns null while no provider has been set, for example before the first Start.
        return pluginLicenseCodeDataProvider?.Invoke(productOption, codeParametersProvider);
    }

    /// <summary>
    /// Lists every file below the directory recursively and pairs each with the names of the
    /// subdirectories leading to it; for root/x64/linux/a.dll the segments are x64 and linux, and
    /// files directly in root get no segments.
    /// </summary>
    private static IEnumerable<(FileInfo FileInfo, string[] ArchitectureIdentifiers)> getNativeDirectories(DirectoryInfo directory) {
        var result = new List<(FileInfo FileInfo, string[])>();
        var archIds = new List<string>();

        walkDirectory(directory);

        return result;

        void walkDirectory(DirectoryInfo currentDirectory) {
            var files = currentDirectory.GetFiles("*.*", SearchOption.TopDirectoryOnly);
            // Snapshot of the current path, since archIds keeps changing while the walk continues.
            var pathSegments = archIds.ToArray();

            result.AddRange(files.Select(f => (f, pathSegments)));

            foreach (var subDirectory in currentDirectory.GetDirectories()) {
                // archIds works as a stack: push the subdirectory name, recurse, pop, so sibling
                // directories never see each other's names.
                archIds.Add(subDirectory.Name);

                walkDirectory(subDirectory);

                archIds.RemoveAt(archIds.Count - 1);
            }
        }
    }

    private static List<PluginInfo> InternalStart(string pluginsStoreDirectory, string pluginsDataDirectory, CodabixProductOptions engineLicenseProductOptions, bool engineLicenseIsInGracePeriod, Action<string> updateStatusCallback, bool isLivingObject) {
        var loadedPlugins = new List<PluginInfo>();

        try {
            var pluginsRoot = new DirectoryInfo(pluginsStoreDirectory);

            if (updateStatusCallback != null) {
                updateStatusCallback(string.Format("Discovering plugins ..."));
            }

            // Command-line entries keyed by file name; each one that matches a discovered file
            // replaces it and is removed, and the ones left are loaded after the scan.
            var predefinedAssemblies = getPredefinedAssemblies();

            if (pluginsRoot.Exists) {
                // ToList finishes the whole directory walk before any assembly is loaded.
                foreach (var (discoveredFile, archIds) in getNativeDirectories(pluginsRoot).ToList()) {
                    var file = discoveredFile;

                    if (predefinedAssemblies.ContainsKey(file.Name)) {
                        file = predefinedAssemblies[file.Name];
                        predefinedAssemblies.Remove(file.Name);
                    }

                    // Returns null for rejected names or failed loads, so such files are skipped
                    // rather than aborting Start.
                    var p = createPluginInfo(file, pluginsDataDirectory, engineLicenseProductOptions, engineLicenseIsInGracePeriod, archIds, isLivingObject);

                    if (p != null) {
                        loadedPlugins.Add(p);
                    }
                }
            }

            foreach (var entry in predefinedAssemblies.Values) {
                // Plugins given only on the command line use their own directory as the native
                // directory, with no subdirectory segments.
                var plugin = createPluginInfo(entry, entry.DirectoryName, engineLicenseProductOptions, engineLicenseIsInGracePeriod, Array.Empty<string>(), isLivingObject);

                if (plugin != null) {
                    loadedPlugins.Add(plugin);
                }
            }

            #region mark segregation

            foreach (var item in loadedPlugins) {
                var assembly = item.Host.ContainedAssembly;

                // A plugin is segregated when its assembly simple name ends with .Implementation,
                // ignoring case; this drives both the sort weight and the two-phase shutdown in
                // Stop.
                item.Segregated = assembly.GetName().Name.EndsWith(".Implementation", StringComparison.OrdinalIgnoreCase);
            }

            #endregion

            #region sort plugins

            // Ascending weight: 0 for a few fixed name suffixes, 2 for segregated, 1 for the rest.
            // List.Sort is not stable, so plugins of equal weight get no guaranteed order.
            loadedPlugins.Sort((a, b) => calculateSortWeight(a) - calculateSortWeight(b));

            #endregion

            foreach (var item in loadedPlugins) {
                try {
                    var host = item.Host;

                    // Initialization runs in sorted order, and the first failure stops the rest.
                    host.CreateAndInitializePluginInstance(isLivingObject);

                    if (!isLivingObject) {
                        deliverPluginLoadedEvent(new(host));
                    }
                }
                catch (Exception x) when (x.CanCatch()) {
                    // Exceptions raised inside a reflective call arrive wrapped in
                    // TargetInvocationException; the inner exception is the one reported as the
                    // cause.
                    var rootCause = (x as System.Reflection.TargetInvocationException)?.InnerException ?? x;

                    throw new PluginLoadException("Failed to initialize plugin \"" + item.Host.ContainedAssembly + "\".", rootCause);
                }
            }
        }
        catch {
            // Disposes every host created so far, initialized or not, then rethrows the original
            // exception.
            foreach (var item in loadedPlugins) {
                item.Host.Dispose();
            }

            throw;
        }

        return loadedPlugins;
    }

    private static void deliverPluginLoadedEvent(CodabixPluginHostEventArgs e) { 
        // The local copy keeps a concurrent removal from clearing the field between the null check
        // and the call.
        var h = pluginLoaded;

        if (h == null) {
            return;
        }

        h(null, e);
    }

    /// <summary>
    /// Returns a new PluginInfo for an accepted, loadable assembly, or null. The file name is
    /// checked before loading and the real assembly name after, because the two can differ.
    /// </summary>
    private static PluginInfo createPluginInfo(FileInfo fileInfo, string nativesDirectory, CodabixProductOptions engineLicenseProductOptions, bool engineLicenseIsInGracePeriod, string[] isa, bool instantiateLivingObject) {
        if (!isAssemblyNameAccepted(Path.GetFileNameWithoutExtension(fileInfo.Name))) {
            return null;
        }

        Assembly assembly = null;
        AssemblyLoadContext alc = null;

        try {
            lock (predefinedAssembliesLock) {
                Exception exception = null;

                // With caching, the first call for a path loads it and stores the assembly or the
                // exception; later calls for the same full path reuse that outcome without loading
                // again.
                if (predefined || !predefinedAssemblies.TryGetValue(fileInfo.FullName, out var item)) {
                    alc = new PluginLoadContext(
                        fileInfo.FullName,
                        "Plugin Manager loaded plugin " + fileInfo.Name,
                        predefined
                    );

                    try {
                        assembly = alc.LoadFromAssemblyPath(fileInfo.FullName);
                    }
                    catch (Exception x) when (!predefined && x.CanCatch()) {
                        exception = x;
                    }

                    if (!predefined) {
                        // A cached assembly is kept, so its context is dropped here; the host then
                        // gets a null context and the failure paths below have nothing to unload.
                        alc = null;

                        predefinedAssemblies.Add(fileInfo.FullName, (assembly, exception));
                    }
                }
                else {
                    (assembly, exception) = item;
                }

                if (exception != null) {
                    // Rethrows a stored load failure with its original stack trace; the throw
                    // after it is never reached but ends the block for the compiler.
                    ExceptionDispatchInfo.Throw(exception);
                    throw exception;
                }
            }

            if (!instantiateLivingObject) {
                CodabixRuntimeLog.LogDebug($"[PluginManager] - Assembly load context of \"{fileInfo.FullName}\" is {assembly}");
            }
        }
        catch (Exception x) when (x.CanCatch()) {
            // Only a context created without caching can still be set here; unloading it releases
            // the assembly that was rejected or failed.
            alc?.Unload();

            if (!instantiateLivingObject) {
                CodabixRuntimeLog.LogDebug($"[PluginManager] - An exception occured while inspecting the assembly of \"{fileInfo.FullName}\": {x.Message}");
            }

            return null;
        }

        if (isAssemblyNameAccepted(assembly.GetName())) {
            // The native path joins the natives directory with the subdirectory segments, for
            // example data plus x64 and linux gives data/x64/linux, while the second path holds
            // only the segments.
            return new(new PluginHost(alc, assembly, Path.Combine(new[] { nativesDirectory }.Concat(isa).ToArray()), Path.Combine(isa), engineLicenseProductOptions, false, engineLicenseIsInGracePeriod));
        }

        alc?.Unload();

        return null;
    }

    private static IDictionary<string, FileInfo> getPredefinedAssemblies() {
        var allRootParameters = CodabixEnvironment.ProcessedCommandLineArguments;

        // Each argument is split at '=' with trimming; only an exact --plugins name counts. Its
        // value is split at commas, trimmed and stripped of empties, so --plugins = a.dll, ,b.dll
        // yields a.dll and b.dll, and several --plugins arguments are merged.
        var selection = allRootParameters.Select(p => (Name: p.Split('=', StringSplitOptions.TrimEntries)[0], Value: p.Split('=', StringSplitOptions.TrimEntries).ElementAtOrDefault(1))).Where(p => p.Name == PluginListCommandLineArgumentPrefix).SelectMany(p => (p.Value ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

        // Keyed by file name without directory; two entries with the same file name make
        // ToDictionary throw.
        return selection.Select(p => new FileInfo(p)).ToDictionary(f => f.Name);
    }

    private static void InternalInvokePostInitializeHooks(Action<string> updateStatusCallback)
    {
        var hosts = pluginHosts;

        foreach (var item in plugins)
        {
            var host = item.Host;

            CodabixRuntimeLog.LogDebug($"[PluginManager] - Invoking post initialize callback of plugin \"{host.ContainedAssembly.ToString()}\" ...");

            // Every handler shares the same hosts list, so a host already waiting for a delivery
            // is not scheduled twice.
            item.PluginDataProviderClient = (sender, e) => queueScheduleEvent(hosts, item);

            try
            {
                // The handler is attached before the callback runs, so notifications raised during
                // post-initialization are already queued.
                host.PluginDataProviderClient += item.PluginDataProviderClient;

                host.InvokePostInitializeCallback(updateStatusCallback);

                item.Enabled = true;
            }
            catch (Exception x) when (x.CanCatch())
            {
                // A failed hook is logged and does not stop the remaining plugins; the plugin
                // stays disabled, so Stop skips its pre-unload callback.
                var message = x.Message;

                CodabixRuntimeLog.LogError($"Failed to post initialize plugin \"{host.ContainedAssembly}\": " + message);
            }
        }
    }

    private static void queueScheduleEvent(List<PluginHost> pendingHosts, PluginInfo item) {
        // The check and the add happen under one lock, so concurrent notifications for a host
        // schedule a single delivery.
        lock (pendingHosts) {
            if (pendingHosts.Contains(item.Host)) {
                return;
            }

            pendingHosts.Add(item.Host);

            CodabixEntityTaskScheduler.Schedule(() => {
                lock (pendingHosts) {
                    // The host is removed before delivery starts, so notifications raised during
                    // delivery schedule a new pass instead of being lost; the pass then handles
                    // pending events of every plugin, not just this one.
                    pendingHosts.Remove(item.Host);
                }

                deliverPendingEvents();
            });
        }
    }

    private static bool isAssemblyNameAccepted(string assemblyName) {
        // Names under the company and software prefix are accepted only when the remaining suffix
        // exactly matches one of a fixed set; any other suffix returns false without trying the
        // other rules.
        if (assemblyName.StartsWith($"{CodabixEnvironment.CompanyName}.{CodabixEnvironment.SoftwareName}.", StringComparison.Ordinal)) {
            var extension = assemblyName.Substring($"{CodabixEnvironment.CompanyName}.{CodabixEnvironment.SoftwareName}.".Length);

            // A case's when clause must hold for a match; every case that matches falls through to
            // return true.
            switch (extension.Length) {
                case 17 when extension[0] switch { 'A' => extension == "Codabix0111Anew", 'C' => extension == "Codabix0111CoreImage", 'O' => extension == "Codabix0111Origin", 'S' => extension == "Codabix0111Server", 'U' => extension == "Codabix0111Ultra", 'X' => extension == "Codabix0111Execution", _ => false }:
                case 14 when extension[0] switch { 'D' => extension == "Codabix1000Design", 'H' => extension == "Codabix1000Host", 'P' => extension == "Codabix1000Plugin", 'S' => extension == "Codabix1000Smart", _ => false }:
                case 18 when extension[2] switch { 'd' => extension == "Codabix1000Standard", 'l' => extension == "Codabix1001Legacy", 'm' => extension == "Codabix1000Premium", 'c' => extension == "Codabix1001Classic", _ => false }:
                case 19 when extension[4] switch { 'm' => extension == "Codabix10010Premium", 'l' => extension == "Codabix10010Legacy", 'n' => extension == "Codabix10011Anniversary", 'I' => extension == "Codabix10010Impact", '0' => extension == "Codabix100100000", 'B' => extension == "Codabix100100001", _ => false }:
                case 23 when extension[0] switch { 'E' => extension == "Codabix10100Enterprise", 'O' => extension == "Codabix10100Optimum", _ => false }:
                case 22 when extension[1] switch { 'q' => extension == "Codabix10101Ultra", 'i' => extension == "Codabix10101Origin", 'e' => extension == "Codabix10100Execution", _ => false }:
                case 21 when extension[1] switch { 'c' => extension == "Codabix10110Client", 'i' => extension == "Codabix10110Origin", _ => false }:
                case 24 when extension == "Codabix10110Client.Desktop":
                case 20 when extension == "Codabix10100Logistics":
                case 8 when extension == "Codabix1100Plugin":
                case 29 when extension == "Codabix10010Anniversary.Execution":
                case 15 when extension == "Codabix10111Execution":
                case 26 when extension == "Codabix10110Client.Core.Network":
                case 28 when extension == "Codabix10110Client.Core.Interactive": {
                    return true;
                }
            }

            return false;
        }

        // plugin assemblies are named after the software (Codabix.S7DevicePlugin, Codabix.DemoDataContinuous, ...); the host's own assemblies beside it are none
        if (assemblyName.StartsWith($"{CodabixEnvironment.SoftwareName}.", StringComparison.Ordinal)) {
            // Rejected when an assembly of the same simple name is already loaded in the default
            // context, which keeps the host's own assemblies from loading again as plugins.
            return !AssemblyLoadContext.Default.Assemblies.Any(a => a.GetName().Name == assemblyName);
        }

        // Names under this other fixed prefix are accepted as they are; every other name is
        // rejected.
        if (assemblyName.StartsWith("Lorvirix.", StringComparison.Ordinal)) {
            return true;
        }

        return false;
    }

    private static bool isAssemblyNameAccepted(AssemblyName assemblyName) {
        return isAssemblyNameAccepted(assemblyName.Name);
    }

    private static void unloadPlugin(PluginInfo item, Action<string> updateStatusCallback) {
        var host = item.Host;

        // Detaching first means the plugin can no longer schedule deliveries while it is being
        // stopped.
        host.PluginDataProviderClient -= item.PluginDataProviderClient;

        if (item.Enabled) {
            // a plugin that fails to stop does not keep the others from stopping
            try {
                host.InvokePreUnloadCallback(updateStatusCallback);
            }
            catch (Exception x) when (x.CanCatch()) {
                CodabixRuntimeLog.LogError($"Failed to stop plugin \"{host.ContainedAssembly}\": " + x.Message);
            }
            // Cleared even after a failure, so repeated unloading never calls the pre-unload
            // callback twice.
            item.Enabled = false;
        }
    }
    
    private static void deliverPendingEvents() {
        // Reads plugins at run time and handles hosts in initialization order; each failure is
        // logged so the remaining hosts still get their pending events.
        foreach (var plugin in plugins) {
            var host = plugin.Host;

            try {
                host.HandlePendingEvents();
            }
            catch (Exception x) when (x.CanCatch()) {
                CodabixRuntimeLog.LogError($"Failed to restart plugin \"{host.ContainedAssembly}\": " + x.Message);
            }
        }
    }

    private static int calculateSortWeight(PluginInfo item) {
        var name = item.Host.ContainedAssembly.GetName().Name;

        // These fixed suffixes, ignoring case, put a plugin ahead of all others; since weights are
        // only 0 to 2, subtracting them in the sort comparison cannot overflow.
        if (name.EndsWith(".Codabix0101Plugin", StringComparison.OrdinalIgnoreCase) || name.EndsWith("Codabix0111Server", StringComparison.OrdinalIgnoreCase) || name.EndsWith("Codabix0111Execution", StringComparison.OrdinalIgnoreCase)) {
            return 0;
        }

        if (item.Segregated) {
            return 2;
        }

        return 1;
    }

    #endregion
}
