/*
 * Wraps a configuration handler in a queued dispatcher. The base dispatcher is given the JSON
 * callback, an optional break function and the value 125. The watcher also keeps the handler's
 * change registry and starts an empty list of its own runtime log entries, with the stop flag left
 * false.
 */
using Codabix.Handlers.Configuration;

internal sealed partial class ConfigurationChangeWatcher : QueuedDispatcher {
    private readonly ConfigurationHandler.ChangeRegistry _configurationHandlerInternal;
    private readonly List<ConfigurationHandler.RuntimeLogEntry> _ownRegistrations;
    private bool _stop;

    public ConfigurationChangeWatcher(
            ConfigurationHandler configurationHandler,
            ConfigurationHandler.ChangeRegistry configurationHandlerInternal,
            Action<Newtonsoft.Json.Linq.JObject> callback,
            Func<bool>? breakFunction = null
        ) : base(configurationHandler, callback, breakFunction, 125) {
        this._configurationHandlerInternal = configurationHandlerInternal;
        this._ownRegistrations = new List<ConfigurationHandler.RuntimeLogEntry>();
    }
}
