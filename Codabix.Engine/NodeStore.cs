/*
 * Holds a node tree with indexes by numeric id and by Guid, a registry of value types, lists of
 * change handlers paired with an access level, and a table of the system folder nodes. Lock access
 * goes through an async reader-writer lock. AcquireLockAsync either nests inside the session
 * already current for the caller, or creates a NodeLockSession and waits for the read or write
 * lock. A timed-out wait is retried while writeVersion keeps changing, and is otherwise handed to
 * ThrowDeadLock. NodeValueReader feeds values from a delegate back into a node through the current
 * lock session.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.Threading;
using Lorvirix;

internal sealed partial class NodeStore : IDisposable {
  #region Konstanten

  public static readonly bool IsEnabled = true;

  #endregion
  #region Felder

  /// <summary>
  /// Parsed when the type is initialised; a string that is not in Guid format makes Guid.Parse
  /// throw, and the type then fails to initialise.
  /// </summary>
  public static readonly Guid NodeGuidAlpha = Guid.Parse(StringTable.GetString2(-1202440219));
  public static readonly Guid NodeGuidBeta = Guid.Parse(StringTable.GetString2(-1202440306));
  public static readonly Guid NodeGuidGamma = Guid.Parse(StringTable.GetString2(-1202440261));
  public static readonly Guid NodeGuidDelta = Guid.Parse(StringTable.GetString2(-1202440092));

  /// <summary>
  /// Per-thread flags that start as false on every thread; they are separate from the session held
  /// in executionFlowState.
  /// </summary>
  private static readonly ThreadLocal<bool> threadInReadLock = new ThreadLocal<bool>();
  private static readonly ThreadLocal<bool> threadInWriteLock = new ThreadLocal<bool>();
  /// <summary>
  /// Holds a NodeLockSession per execution flow rather than per thread.
  /// </summary>
  private static readonly CodabixExecutionFlowLocal<NodeLockSession> executionFlowState = new CodabixExecutionFlowLocal<NodeLockSession>();

  private bool isDisposed;
  private bool isStarted;

  /// <summary>Der Wurzelknoten des Codabix-Systems.</summary>
  private readonly TreeNode rootNode;

  private long nextNodeId;
  private long nextTypeId;

  /// <summary>
  /// Holds the same TreeNode objects as nodesByGuid, indexed a second way.
  /// </summary>
  private readonly IDictionary<long, TreeNode> nodesById;

  private readonly IDictionary<Guid, TreeNode> nodesByGuid;

  /// <summary>Wörterbuch, das die Wertetypen dokumentiert.</summary>
  private readonly Dictionary<long, CodabixType> typesById;

  private readonly ICodabixAsyncReaderWriterLock asyncRwLock;

  /// <summary>
  /// Read by AcquireLockAsync before and after a lock wait; a change between the two reads leads to
  /// a retry instead of a deadlock report.
  /// </summary>
  private int writeVersion;

  /// <summary>
  /// Each handler is stored with the access level it was registered for.
  /// </summary>
  private readonly List<(Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangedEventArgs>, CodabixNodeLockAccessLevel)> changedHandlers;
  private readonly List<(Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangeCompletedEventArgs>, CodabixNodeLockAccessLevel)> changeCompletedHandlers;

  private DbCommandPipeline? systemdatenbank;
  private ThreadedNodeUpdater? changeTracker;

  private readonly CodabixScheduler scheduler;
  private readonly CodabixBackgroundOperationTracker backgroundTracker;

  private bool isRunning;
  private Thread? workerThread;
  private SemaphoreSlim? workSignal;

  /// <summary>
  /// Maps each system node identifier to a folder description whose Guid equals its key; all eight
  /// entries are folders and use the same string for Name and DisplayName. A duplicate key would
  /// make the collection initializer throw during type initialisation.
  /// </summary>
  private static readonly IReadOnlyDictionary<Guid, CodabixNodeStructure> KnownNodeStructures = new Dictionary<Guid, CodabixNodeStructure> {
    {
      CodabixSystemNodeIdentifiers.SystemNode,
      new CodabixNodeStructure {
        Guid = CodabixSystemNodeIdentifiers.SystemNode,
        Name = StringTable.GetString2(-1202440175),
        DisplayName = StringTable.GetString2(-1202440175),
        Description = StringTable.GetString2(-1202440164),
        Type = CodabixNodeType.Folder,
      }
    },
    {
      CodabixSystemNodeIdentifiers.MainNode,
      new CodabixNodeStructure {
        Guid = CodabixSystemNodeIdentifiers.MainNode,
        Name = StringTable.GetString2(-1202369241),
        DisplayName = StringTable.GetString2(-1202369241),
        Description = StringTable.GetString2(-1202439962),
        Type = CodabixNodeType.Folder,
      }
    },
    {
      CodabixSystemNodeIdentifiers.DevicesNode,
      new CodabixNodeStructure {
        Guid = CodabixSystemNodeIdentifiers.DevicesNode,
        Name = StringTable.GetString2(-1202440049),
        DisplayName = StringTable.GetString2(-1202440049),
        Description = StringTable.GetString2(-1202440035),
        Type = CodabixNodeType.Folder,
      }
    },
    {
      CodabixSystemNodeIdentifiers.ExchangeNode,
      new CodabixNodeStructure {
        Guid = CodabixSystemNodeIdentifiers.ExchangeNode,
        Name = StringTable.GetString2(-1202439864),
        DisplayName = StringTable.GetString2(-1202439864),
        Description = StringTable.GetString2(-1202439847),
        Type = CodabixNodeType.Folder,
      }
    },
    {
      CodabixSystemNodeIdentifiers.InterfacesNode,
      new CodabixNodeStructure {
        Guid = CodabixSystemNodeIdentifiers.InterfacesNode,
        Name = StringTable.GetString2(-1202368699),
        DisplayName = StringTable.GetString2(-1202368699),
        Description = StringTable.GetString2(-1202439934),
        Type = CodabixNodeType.Folder,
      }
    },
    {
      CodabixSystemNodeIdentifiers.ExtensionsNode,
      new CodabixNodeStructure {
        Guid = CodabixSystemNodeIdentifiers.ExtensionsNode,
        Name = StringTable.GetString2(-1202439895),
        DisplayName = StringTable.GetString2(-1202439895),
        Description = StringTable.GetString2(-1202439880),
        Type = CodabixNodeType.Folder,
      }
    },
    {
      CodabixSystemNodeIdentifiers.PluginsNode,
      new CodabixNodeStructure {
        Guid = CodabixSystemNodeIdentifiers.PluginsNode,
        Name = StringTable.GetString2(-1202439708),
        DisplayName = StringTable.GetString2(-1202439708),
        Description = StringTable.GetString2(-1202439694),
        Type = CodabixNodeType.Folder,
      }
    },
    {
      CodabixSystemNodeIdentifiers.EnvironmentNode,
      new CodabixNodeStructure {
        Guid = CodabixSystemNodeIdentifiers.EnvironmentNode,
        Name = StringTable.GetString2(-1202439788),
        DisplayName = StringTable.GetString2(-1202439788),
        Description = StringTable.GetString2(-1202439770),
        Type = CodabixNodeType.Folder,
      }
    },
  };

  /// <summary>
  /// The root node gets this store with no id and no Guid, so it is built after every collection
  /// field has been assigned.
  /// </summary>
  private NodeStore(NodeService projectSettings) {
    nodesById = new Dictionary<long, TreeNode>();
    nodesByGuid = new Dictionary<Guid, TreeNode>();
    typesById = new Dictionary<long, CodabixType>();
    asyncRwLock = new CodabixSemaphoreAsyncReaderWriterLockSlim();

    changedHandlers = new List<(Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangedEventArgs>, CodabixNodeLockAccessLevel)>();
    changeCompletedHandlers = new List<(Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangeCompletedEventArgs>, CodabixNodeLockAccessLevel)>();

    scheduler = new CodabixScheduler();
    backgroundTracker = new CodabixBackgroundOperationTracker();

    SettingsProvider = projectSettings;
    rootNode = new TreeNode(this, default(long?), default(Guid?));
  }

  #endregion
  #region Methoden
  #region Ressourcenfreigabe

  /// <summary>
  /// Gibt die Ressourcen frei, die eine <see cref="NodeStore"/> beansprucht.
  /// </summary>
  public void Dispose() {
    // The usual dispose pattern: Dispose(bool) does the freeing, and finalisation is then
    // suppressed.
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  #endregion
  #region Serialisierungsdaten

  /// <summary>
  /// Bundles one node value with an optional type node value and an optional destination string.
  /// </summary>
  private readonly struct PendingWrite {
    public PendingWrite(CodabixNodeValue nodeValue, CodabixNodeValue? typeNodeValue, string? destination) {
      this.nodeValue = nodeValue;
      this.typeNodeValue = typeNodeValue;
      this.destination = destination;
    }

    private readonly CodabixNodeValue nodeValue;
    private readonly CodabixNodeValue? typeNodeValue;
    private readonly string? destination;
  }

  #endregion

  /// <summary>
  /// Writes the value returned by valueProvider into the single node it was given.
  /// </summary>
  private sealed class NodeValueReader : CodabixNodeReader {
    private readonly TreeNode node;
    private readonly Func<CodabixNodeValue> valueProvider;

    public NodeValueReader(TreeNode node, Func<CodabixNodeValue> valueProvider) {
      this.node = node;
      this.valueProvider = valueProvider;
    }

    /// <summary>
    /// Ignores destinations. The method is not async, so an exception from valueProvider is thrown
    /// from the call itself rather than through the returned task.
    /// </summary>
    public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> destinations) {
      var value = valueProvider();

      try {
        // Uses mode OverrideActive through the caller's current lock session; exceptions that pass
        // CanCatch are swallowed, so a failed write still completes the task.
        GetCurrentLockSession().WriteNodeValuesScheduled(new CodabixWriteNodeValueTuple[] { new CodabixWriteNodeValueTuple(node, value, null, CodabixWriteNodeValueOption.None, CodabixWriteNodeValueOption.None) }, CodabixWriteNodeValueMode.OverrideActive);
      } catch (Exception ex) when (ex.CanCatch()) {
      }

      return Task.CompletedTask;
    }
  }

  /// <summary>
  /// If the caller already has a session, a nested lock is entered on it without waiting on
  /// asyncRwLock; otherwise a new session is created and returned only once the lock is held.
  /// </summary>
  private async Task<ICodabixNodeSession> AcquireLockAsync(CodabixNodeLockMode mode, CodabixNodeLockAccessLevel accessLevel) {
    if (GetCurrentLockSession() != null) {
      ThrowIfInEventHandler();

      return EnterNestedLock(mode, accessLevel);
    }

    var session = new NodeLockSession(this, mode, accessLevel);

    await AcquireLockAsync(session);

    return session;
  }

  private async Task AcquireLockAsync(NodeLockSession session) {
    ThrowIfInEventHandler();
    // Picks a wait of 1,200,000 ms (20 minutes) per attempt when true, or an unlimited wait (-1)
    // when false.
    GetUseLockTimeout(out bool timeoutOccurrence);

    for (; ; ) {
      // The barrier keeps the read of writeVersion from using a stale value.
      Thread.MemoryBarrier();

      var targetValue = writeVersion;
      // The mode picks a write or read lock; default passes no cancellation token.
      var state = session.Mode == CodabixNodeLockMode.Write
        ? await asyncRwLock.TryEnterWriteLockAsync(timeoutOccurrence ? 1200000 : -1, default)
        : await asyncRwLock.TryEnterReadLockAsync(timeoutOccurrence ? 1200000 : -1, default);
      if (!state) {
        Thread.MemoryBarrier();

        // Example: the version is 7 before the wait and 8 after a timeout, so a writer made
        // progress and the loop tries again. If it is still 7, nothing moved during the whole wait
        // and ThrowDeadLock is called.
        if (writeVersion != targetValue) continue;
        ThrowDeadLock();
      }

      break;
    }

    // Runs only after the lock is held.
    OnLockAcquired(session);
  }

  #endregion
}
