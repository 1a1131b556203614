/*
 * Holds the shared state for hosting scripts in the plugin. The constructor resolves the node,
 * user and request-handler services from the plugin host. Its fields hold script sessions, timers,
 * event subscriptions, a background-operation tracker, and two threads, each with its own
 * semaphore. Nested record types carry per-script identifiers, names, state, messages and
 * dependency lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Codabix;
using Codabix.Plugin;
using Codabix.Threading;

internal sealed partial class PluginServiceHost {

    private readonly object syncRoot = new object ();
    private readonly ICodabixNodeService nodeService;
    private readonly ICodabixUserService userService;
    private readonly ICodabixRequestHandlerService requestHandlerService;
    /// <summary>
    /// Sessions sit in a SortedDictionary, so enumerating them visits them in ascending id order.
    /// </summary>
    private readonly IDictionary<long, ScriptSession> sessions = new SortedDictionary<long, ScriptSession>
();
    private readonly List<TimerEntry> timers = new List<TimerEntry> ();
    /// <summary>
    /// The default string comparer here is case-sensitive, and adding a key that is already present
    /// throws.
    /// </summary>
    private readonly IDictionary<string, EventSubscription> subscriptions = new Dictionary<string, EventSubscription> ();
    private readonly CodabixBackgroundOperationTracker backgroundOperations = new
CodabixBackgroundOperationTracker ();
    private Thread workerThread;
    private bool isRunning;
    private SemaphoreSlim workerSignal;
    private Thread secondaryThread;
    private SemaphoreSlim secondarySignal;

    public PluginServiceHost (ICodabixPluginHost host) {
        // First() throws if the host registers no service of the requested type, so construction
        // fails unless all three services exist.
        this.nodeService = host.GetServices<ICodabixNodeService>().First();
        this.userService = host.GetServices<ICodabixUserService>().First();
        this.requestHandlerService = host.GetServices<ICodabixRequestHandlerService>().First();
    }

    private class TrackedItemBase {

        private long id;
        private bool isActive;
    }

    private struct ScriptRunState {

        private long id;
        private List<string> messages;
        private CodabixScriptState state;
        private string name;
        private bool isEnabled;
        private bool isRunning;
    }

    /// <summary>
    /// Inherits the id and active flag from TrackedItemBase alongside its own itemId field.
    /// </summary>
    private sealed class ScriptItemRecord : TrackedItemBase {

        private string name;
        private string path;
        private string script;
        private long itemId;
        private string description;
        private List<string> dependencies;
    }
}
