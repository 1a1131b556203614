using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.Threading;
using Lorvirix;

/// <summary>
/// The node store: the in-memory node tree of the engine with its lock (one session at a time holds it), the
/// change events, value writes and reads, the scheduled writes of the node service and the hand-off of node
/// changes, values and history values to the database (through <see cref="NodeLockTransaction"/> and
/// <see cref="DbCommandPipeline"/>).
/// </summary>
internal sealed partial class NodeStore
{
    /// <summary>
    /// The session of the current execution flow (a fresh box per lock acquisition, see <see cref="PrepareFlow"/>). Timers and
    /// tasks started in the flow capture the box too: the flow holds the session only on the thread that runs it (<see cref="threadSession"/>).
    /// </summary>
    private static readonly AsyncLocal<StrongBox<NodeLockSession>> flowSession = new AsyncLocal<StrongBox<NodeLockSession>>(static change =>
    {
        // the thread leaves the flow of a session it runs without having taken its lock synchronously (an async holder awaits)
        if (change.ThreadContextChanged && !threadPinned && change.PreviousValue?.Value is { } left && ReferenceEquals(threadSession, left))
        {
            threadSession = null;
            left.GetStore().parkedSession = left;
        }
    });

    /// <summary>
    /// The asynchronous holder whose flow no thread runs while it awaits: the thread that goes on with its flow takes it up
    /// (its continuation may come on another thread, also right after the lock was acquired).
    /// </summary>
    private NodeLockSession parkedSession;

    /// <summary>The holder that took the lock synchronously (its thread runs its flow until it releases it).</summary>
    private NodeLockSession pinnedSession;

    /// <summary>The session whose flow the current thread runs (it acquired, resumed or used the lock in it).</summary>
    [ThreadStatic]
    private static NodeLockSession threadSession;

    /// <summary>Whether the current thread took the lock of <see cref="threadSession"/> synchronously (it runs the flow until it releases it).</summary>
    [ThreadStatic]
    private static bool threadPinned;

    [ThreadStatic]
    private static bool rollingBack;

    [ThreadStatic]
    private static int callbackDepth;

    private static readonly EventDispatcher eventDispatcher = new EventDispatcher();

    /// <summary>The session that currently holds the lock (null while the lock is free or suspended).</summary>
    private volatile NodeLockSession activeSession;

    private readonly object scheduledWritesSync = new object();
    private readonly Queue<(IReadOnlyList<CodabixWriteNodeValueTuple> Values, Action<IReadOnlyList<CodabixNodeValueStatus?>> Callback, CodabixWriteNodeValueMode Mode)> scheduledWrites
        = new Queue<(IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>, CodabixWriteNodeValueMode)>();

    private NodeValueCache nodeCache;

    /// <summary>Gets the node service this store belongs to (the sender of the service events).</summary>
    internal NodeService SettingsProvider { get; }

    internal static NodeStore Create(NodeService service) => new NodeStore(service);

    /// <summary>Gets the running node store (the engine has one).</summary>
    internal static NodeStore Current { get; private set; }

    #region Lifecycle

    /// <summary>Loads the node tree from the project database, creates the missing system nodes and starts the workers.</summary>
    internal void Start()
    {
        if (isStarted)
        {
            return;
        }

        LoadFromDatabase();

        systemdatenbank = CreateCommandPipeline();

        isRunning = true;
        workSignal = new SemaphoreSlim(0);
        workerThread = CodabixTaskFactory.CreateThread(ScheduledWritesWorker);
        workerThread.IsBackground = true;
        workerThread.Name = "Codabix node store";
        workerThread.Start();

        using (var session = EnterLock(CodabixNodeLockMode.Write, CodabixNodeLockAccessLevel.System))
        {
            EnsureSystemNodes((NodeLockSession)session);
        }

        changeTracker = new ThreadedNodeUpdater(this);
        changeTracker.RunInBackground();
        isStarted = true;
        Current = this;
    }

    private void Dispose(bool disposing)
    {
        if (isDisposed)
        {
            return;
        }

        if (ReferenceEquals(Current, this))
        {
            Current = null;
        }

        if (!disposing)
        {
            isDisposed = true;
            return;
        }

        isRunning = false;
        changeTracker?.Dispose();
        changeTracker = null;

        if (workerThread != null)
        {
            // the worker writes what is still queued, then ends
            workSignal.Release();
            workerThread.Join();
            workerThread = null;
        }

        isDisposed = true;
        backgroundTracker.Shutdown();

        try
        {
            scheduler.Dispose();
        }
        catch (Exception ex) when (ex.CanCatch())
        {
        }

        // the database writer writes what is still queued for the databases
        systemdatenbank?.Dispose();
        systemdatenbank = null;
        workSignal?.Dispose();
        asyncRwLock.Dispose();
    }

    public override string ToString() => "the node store";

    internal bool IsStarted => isStarted;

    internal DbCommandPipeline GetCommandPipeline() => systemdatenbank;

    internal NodeValueCache GetNodeCache() => nodeCache ??= new NodeValueCache(this);

    internal NodeStore GetNodeCollectionProvider() => this;

    /// <summary>Gets all nodes of the tree (without the root container).</summary>
    internal IEnumerable<TreeNode> GetNodes()
    {
        lock (nodesById)
        {
            return nodesById.Values.ToArray();
        }
    }

    internal ThreadedNodeUpdater GetChangeTracker() => changeTracker;

    internal CodabixScheduler GetScheduler() => scheduler;

    #endregion

    #region Current session and thread state

    /// <summary>Gets the session of the current execution flow, or null if the flow holds no lock.</summary>
    internal static NodeLockSession GetCurrentLockSession()
    {
        var session = flowSession.Value?.Value;
        if (session is { IsDisposed: false, IsSuspended: false } && !ReferenceEquals(threadSession, session))
        {
            // the thread that ran an asynchronous holder may still be leaving its flow when the holder goes on here
            var store = session.GetStore();
            if (!ReferenceEquals(store.pinnedSession, session))
            {
                SpinWait.SpinUntil(() => ReferenceEquals(Volatile.Read(ref store.parkedSession), session) || session.IsDisposed || session.IsSuspended, 100);
            }

            if (Interlocked.CompareExchange(ref store.parkedSession, null, session) == session)
            {
                threadSession = session;
            }
        }

        if (session == null || session.IsDisposed || session.IsSuspended || !ReferenceEquals(threadSession, session))
        {
            // a suspended session waits for readers or writers: its flow (and the tasks it started) must lock anew; a timer or
            // task started in the flow runs on another thread and must lock anew too
            return null;
        }

        return session;
    }

    internal static ICodabixNodeSession GetCurrentSession() => GetCurrentLockSession();

    internal static ICodabixNodeSession GetCurrent() => GetCurrentLockSession();

    internal static ICodabixNodeSession GetActiveSession() => GetCurrentLockSession();

    /// <summary>Gives the current execution flow its own session slot (called before a lock is acquired in it).</summary>
    private static void PrepareFlow()
    {
        if (GetCurrentLockSession() == null)
        {
            flowSession.Value = new StrongBox<NodeLockSession>();
        }
    }

    /// <summary>
    /// Lets the current flow carry <paramref name="session"/>, which holds the lock, where it does not carry it yet (the lock was
    /// awaited inside an async method, whose flow slot its caller does not see): what the session's operation calls sees the
    /// lock as held (CurrentNodeLock, a nested EnterLock) instead of waiting for it.
    /// </summary>
    internal void JoinFlow(NodeLockSession session)
    {
        if (GetCurrentLockSession() == null && ReferenceEquals(activeSession, session))
        {
            flowSession.Value = new StrongBox<NodeLockSession>(session);
            (threadSession, threadPinned) = (session, false);
        }
    }

    /// <summary>Throws if the current thread runs a node event handler (it must not wait for the lock there).</summary>
    internal static void ThrowIfInEventHandler()
    {
        if (IsInEventHandler())
        {
            throw new InvalidOperationException("This operation cannot wait inside a node event handler; use ICodabixNodeLock.ScheduleAction instead.");
        }
    }

    /// <summary>Gets whether the current thread runs a node event handler (actions must be scheduled).</summary>
    internal static bool IsInEventHandler() => threadInReadLock.Value;

    /// <summary>Sets whether the current thread runs a node event handler.</summary>
    internal static void SetInEventHandler(bool value) => threadInReadLock.Value = value;

    /// <summary>Gets whether values may be written directly in the current handler (structure events, not value events).</summary>
    internal static bool CanWriteInEventHandler() => threadInWriteLock.Value;

    internal static bool IsRollingBack() => rollingBack;

    internal static void SetRollingBack(bool value) => rollingBack = value;

    internal static EventDispatcher GetEventDispatcher() => eventDispatcher;

    /// <summary>Gets the session that holds the lock (throws if nobody holds it).</summary>
    internal NodeLockSession RequireSession()
    {
        var session = GetCurrentLockSession();
        if (session != null && ReferenceEquals(session.GetStore(), this) && !session.IsSuspended)
        {
            return session;
        }

        return activeSession ?? throw new InvalidOperationException("The node lock must be held for this operation.");
    }

    /// <summary>Throws if the node lock is not held.</summary>
    internal void ThrowIfLockNotHeld()
    {
        if (activeSession == null && GetCurrentLockSession() == null)
        {
            throw new InvalidOperationException("The node lock must be held for this operation.");
        }
    }

    /// <summary>Gets whether the node belongs to this store and is part of the tree.</summary>
    internal bool ContainsNode(TreeNode node) => node != null && ReferenceEquals(node.Store, this) && !node.IsDetached();

    /// <summary>Gets the root container of the tree.</summary>
    internal TreeNode GetRootNode() => rootNode;

    /// <summary>Gets the tracker of background operations (node commands) that shutdown waits for.</summary>
    internal CodabixBackgroundOperationTracker GetBackgroundTracker() => backgroundTracker;

    #endregion

    #region Locking

    /// <summary>Gets a nested lock on the session the current flow already holds.</summary>
    private ICodabixNodeSession EnterNestedLock(CodabixNodeLockMode mode, CodabixNodeLockAccessLevel accessLevel)
    {
        // a node event handler runs under the session that raised the event (its flow may not carry that session)
        var owner = GetCurrentLockSession() ?? (IsInEventHandler() ? activeSession : null) ?? throw new InvalidOperationException("No node lock is held.");
        return new NodeLockWrapper(owner, (int)accessLevel, null);
    }

    /// <summary>Gets whether lock waits use a timeout (to report a dead lock instead of hanging forever).</summary>
    private void GetUseLockTimeout(out bool timeoutOccurrence)
    {
        timeoutOccurrence = !System.Diagnostics.Debugger.IsAttached;
    }

    /// <summary>Reports that the lock could not be acquired although nobody released it for a long time.</summary>
    private void ThrowDeadLock()
    {
        var message = "The node lock could not be acquired within 20 minutes; a lock holder seems to hang (dead lock).";
        CodabixRuntimeLog.LogError(message);
        throw new TimeoutException(message);
    }

    /// <summary>Called once the lock is acquired for <paramref name="session"/>.</summary>
    private void OnLockAcquired(NodeLockSession session)
    {
        activeSession = session;
        (threadSession, threadPinned) = (session, false);
        session.OnLockAcquired();
        var box = flowSession.Value;
        if (box != null && box.Value == null)
        {
            box.Value = session;
        }
    }

    /// <summary>Enters the lock synchronously (the node service's EnterLock).</summary>
    internal ICodabixNodeSession EnterLock(CodabixNodeLockMode mode, CodabixNodeLockAccessLevel accessLevel)
    {
        if (GetCurrentLockSession() != null || (IsInEventHandler() && activeSession != null))
        {
            return EnterNestedLock(mode, accessLevel);
        }

        ThrowIfDisposed();
        PrepareFlow();
        var session = new NodeLockSession(this, mode, accessLevel);
        EnterLockSync(session);
        return session;
    }

    /// <summary>Enters the lock asynchronously (the node service's EnterLockAsync).</summary>
    internal Task<ICodabixNodeSession> EnterLockAsync(CodabixNodeLockMode mode, CodabixNodeLockAccessLevel accessLevel)
    {
        ThrowIfDisposed();
        PrepareFlow();
        return AcquireLockAsync(mode, accessLevel);
    }

    private void EnterLockSync(NodeLockSession session)
    {
        GetUseLockTimeout(out bool timeoutOccurrence);
        for (; ; )
        {
            Thread.MemoryBarrier();
            var targetValue = writeVersion;
            var state = asyncRwLock.TryEnterWriteLock(timeoutOccurrence ? 1200000 : -1, default);
            if (!state)
            {
                Thread.MemoryBarrier();
                if (writeVersion != targetValue) continue;
                ThrowDeadLock();
            }

            break;
        }

        OnLockAcquired(session);
        threadPinned = true;
        pinnedSession = session;
    }

    /// <summary>Releases the lock for good (the session is disposed).</summary>
    internal void ReleaseLock(NodeLockSession session)
    {
        var box = flowSession.Value;
        if (box != null && ReferenceEquals(box.Value, session))
        {
            box.Value = null;
        }

        if (session.IsSuspended)
        {
            return;
        }

        if (ReferenceEquals(activeSession, session))
        {
            activeSession = null;
        }

        Interlocked.Increment(ref writeVersion);
        asyncRwLock.ExitWriteLock();
    }

    /// <summary>Suspends the lock of <paramref name="session"/> while it waits for node readers or writers.</summary>
    internal void SuspendLock(NodeLockSession session)
    {
        if (session.IsSuspended)
        {
            return;
        }

        session.IsSuspended = true;
        if (ReferenceEquals(activeSession, session))
        {
            activeSession = null;
        }

        Interlocked.Increment(ref writeVersion);
        asyncRwLock.ExitWriteLock();
    }

    /// <summary>Resumes the suspended lock of <paramref name="session"/> (synchronously).</summary>
    internal void ResumeLock(NodeLockSession session)
    {
        if (!session.IsSuspended)
        {
            return;
        }

        GetUseLockTimeout(out bool timeoutOccurrence);
        for (; ; )
        {
            var targetValue = writeVersion;
            if (!asyncRwLock.TryEnterWriteLock(timeoutOccurrence ? 1200000 : -1, default))
            {
                if (writeVersion != targetValue) continue;
                ThrowDeadLock();
            }

            break;
        }

        session.IsSuspended = false;
        activeSession = session;
        threadSession = session;
    }

    /// <summary>Resumes the suspended lock of <paramref name="session"/> (asynchronously).</summary>
    internal async Task ResumeLockAsync(NodeLockSession session)
    {
        if (!session.IsSuspended)
        {
            return;
        }

        GetUseLockTimeout(out bool timeoutOccurrence);
        for (; ; )
        {
            var targetValue = writeVersion;
            if (!await asyncRwLock.TryEnterWriteLockAsync(timeoutOccurrence ? 1200000 : -1, default))
            {
                if (writeVersion != targetValue) continue;
                ThrowDeadLock();
            }

            break;
        }

        session.IsSuspended = false;
        activeSession = session;
        (threadSession, threadPinned) = (session, false);
    }

    internal Task<ICodabixNodeSession> OpenSessionAsync(CodabixNodeLockMode mode, CodabixNodeLockAccessLevel accessLevel) => EnterLockAsync(mode, accessLevel);

    private void ThrowIfDisposed()
    {
        if (isDisposed)
        {
            throw new ObjectDisposedException(nameof(NodeStore));
        }
    }

    #endregion

    #region Service events

    internal void AddEventHandler(Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangedEventArgs> handler, CodabixNodeLockAccessLevel accessLevel)
    {
        if (handler == null) return;
        lock (changedHandlers)
        {
            changedHandlers.Add((handler, accessLevel));
        }
    }

    internal void AddEventHandler(Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangeCompletedEventArgs> handler, CodabixNodeLockAccessLevel accessLevel)
    {
        if (handler == null) return;
        lock (changeCompletedHandlers)
        {
            changeCompletedHandlers.Add((handler, accessLevel));
        }
    }

    internal void RemoveEventHandler(Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangedEventArgs> handler, CodabixNodeLockAccessLevel accessLevel)
    {
        if (handler == null) return;
        lock (changedHandlers)
        {
            int index = changedHandlers.FindLastIndex(h => h.Item1 == handler);
            if (index >= 0) changedHandlers.RemoveAt(index);
        }
    }

    internal void RemoveEventHandler(Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangeCompletedEventArgs> handler, CodabixNodeLockAccessLevel accessLevel)
    {
        if (handler == null) return;
        lock (changeCompletedHandlers)
        {
            int index = changeCompletedHandlers.FindLastIndex(h => h.Item1 == handler);
            if (index >= 0) changeCompletedHandlers.RemoveAt(index);
        }
    }

    /// <summary>Raises the service's NodeChanged event for a change made under the lock.</summary>
    internal void RaiseNodeChanged(CodabixNodeChange change)
    {
        (Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangedEventArgs>, CodabixNodeLockAccessLevel)[] snapshot;
        lock (changedHandlers)
        {
            if (changedHandlers.Count == 0)
            {
                return;
            }

            snapshot = changedHandlers.ToArray();
        }

        var session = RequireSession();
        InvokeHandlers(snapshot, (ICodabixNodeService)SettingsProvider, new CodabixNodeChangedEventArgs(session, change), change.ChangeType == CodabixNodeChangeType.ValueChanged);
    }

    /// <summary>Raises the service's NodeChangeCompleted event for the changes of a transaction.</summary>
    internal void RaiseChangeCompleted(NodeLockSession session, IReadOnlyList<CodabixNodeChange> changes, bool applied)
    {
        (Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangeCompletedEventArgs>, CodabixNodeLockAccessLevel)[] snapshot;
        lock (changeCompletedHandlers)
        {
            if (changeCompletedHandlers.Count == 0)
            {
                return;
            }

            snapshot = changeCompletedHandlers.ToArray();
        }

        InvokeHandlers(snapshot, (ICodabixNodeService)SettingsProvider, new CodabixNodeChangeCompletedEventArgs(session, changes, applied), false);
    }

    /// <summary>
    /// Invokes event handlers (the ones of higher access levels first). While they run, actions that change the tree
    /// must be scheduled (<see cref="IsInEventHandler()"/>); the actions scheduled by them run when the outermost handlers return.
    /// </summary>
    internal void InvokeHandlers<TSender, TArgs>((Codabix.EventHandler<TSender, TArgs>, CodabixNodeLockAccessLevel)[] handlers, TSender sender, TArgs args, bool isValueEvent)
        where TSender : class
        where TArgs : EventArgs
    {
        if (handlers.Length == 0)
        {
            return;
        }

        var ordered = handlers.Length == 1 ? handlers : handlers.OrderByDescending(static h => h.Item2).ToArray();
        bool oldInCallback = threadInReadLock.Value;
        bool oldWriteAllowed = threadInWriteLock.Value;
        threadInReadLock.Value = true;
        threadInWriteLock.Value = !isValueEvent;
        callbackDepth++;
        try
        {
            var session = activeSession ?? GetCurrentLockSession();
            foreach (var (handler, level) in ordered)
            {
                try
                {
                    if (session != null)
                    {
                        using (session.EnterAccessLevel(level))
                        {
                            handler(sender, args);
                        }
                    }
                    else
                    {
                        handler(sender, args);
                    }
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    CodabixRuntimeLog.LogError("A node event handler failed: " + ex);
                }
            }
        }
        finally
        {
            callbackDepth--;
            threadInReadLock.Value = oldInCallback;
            threadInWriteLock.Value = oldWriteAllowed;
        }

        if (callbackDepth == 0 && !oldInCallback)
        {
            (activeSession ?? GetCurrentLockSession())?.RunScheduledActions();
        }
    }

    /// <summary>Queues the completion notifications of transactions; they are delivered or dropped together.</summary>
    internal sealed class EventDispatcher
    {
        private readonly ThreadLocal<List<Action>> queue = new ThreadLocal<List<Action>>(static () => new List<Action>());

        public void Enqueue(Action action) => queue.Value!.Add(action);

        /// <summary>Delivers (<paramref name="deliver"/> = true) or drops the queued notifications.</summary>
        public void Dispatch(bool deliver)
        {
            var list = queue.Value!;
            while (list.Count > 0)
            {
                var actions = list.ToArray();
                list.Clear();
                if (!deliver)
                {
                    return;
                }

                foreach (var action in actions)
                {
                    action();
                }
            }
        }
    }

    #endregion

    #region Node registry

    internal TreeNode FindById(long id)
    {
        lock (nodesById)
        {
            return nodesById.TryGetValue(id, out var node) ? node : null;
        }
    }

    internal TreeNode FindByGuid(Guid guid)
    {
        lock (nodesById)
        {
            return nodesByGuid.TryGetValue(guid, out var node) ? node : null;
        }
    }

    /// <summary>Finds a node by a query identifier (from the root container).</summary>
    internal TreeNode QueryNode(CodabixNodeQueryIdentifier identifier, bool throwIfNotFound) => rootNode.Query(identifier, throwIfNotFound);

    internal void RegisterNode(TreeNode node)
    {
        lock (nodesById)
        {
            nodesById[node.GetLocalId()!.Value] = node;
            nodesByGuid[node.GetGlobalId()!.Value] = node;
            if (node.GetLocalId()!.Value >= nextNodeId)
            {
                nextNodeId = node.GetLocalId()!.Value + 1;
            }
        }
    }

    internal void UnregisterNode(TreeNode node)
    {
        lock (nodesById)
        {
            nodesById.Remove(node.GetLocalId()!.Value);
            nodesByGuid.Remove(node.GetGlobalId()!.Value);
        }
    }

    internal long AllocateNodeId()
    {
        lock (nodesById)
        {
            if (nextNodeId < 2)
            {
                nextNodeId = 2;
            }

            return nextNodeId++;
        }
    }

    #endregion

    #region Types

    internal CodabixType GetTypeByName(string name)
    {
        if (name == null)
        {
            return null;
        }

        foreach (var type in CodabixType.SystemTypes.Values)
        {
            if (string.Equals(type.Name, name, StringComparison.Ordinal) || string.Equals(type.FullName, name, StringComparison.Ordinal))
            {
                return type;
            }
        }

        lock (typesById)
        {
            foreach (var type in typesById.Values)
            {
                if (string.Equals(type.Name, name, StringComparison.Ordinal) || string.Equals(type.FullName, name, StringComparison.Ordinal))
                {
                    return type;
                }
            }
        }

        return null;
    }

    internal CodabixType GetTypeById(long? id)
    {
        if (id == null)
        {
            return null;
        }

        if (CodabixType.SystemTypes.TryGetValue(id.Value, out var systemType))
        {
            return systemType;
        }

        lock (typesById)
        {
            return typesById.TryGetValue(id.Value, out var type) ? type : null;
        }
    }

    /// <summary>Gives a user type that is not yet known an identifier and stores it (with its member types).</summary>
    internal CodabixType EnsureTypeRegistered(CodabixType type)
    {
        if (type == null)
        {
            return null;
        }

        if (type.Identifier is long id)
        {
            if (CodabixType.SystemTypes.ContainsKey(id))
            {
                return type;
            }

            lock (typesById)
            {
                if (typesById.ContainsKey(id))
                {
                    return type;
                }
            }
        }
        else
        {
            var existing = GetTypeByName(type.FullName ?? type.Name);
            if (existing != null)
            {
                return existing;
            }
        }

        foreach (var field in type.Fields)
        {
            EnsureTypeRegistered(field.FieldType);
        }

        return SaveUserType(type);
    }

    internal void RemoveType(CodabixType type)
    {
        lock (typesById)
        {
            typesById.Remove(type.Identifier!.Value);
        }
    }

    internal void RestoreType(CodabixType type)
    {
        lock (typesById)
        {
            typesById[type.Identifier!.Value] = type;
        }
    }

    #endregion
}
