/*
 * Gives code that holds a lock on a node store the means to find nodes, read and write node
 * values, manage subscriptions, run node commands and start transactions. The blocking and
 * awaiting variants share one pattern: they start a callback-based operation on the store, suspend
 * this session's lock, wait for the callback's signal, then resume the lock. Callback reads
 * resolve links and check read access, fill cached values at once, and dispatch the remaining
 * nodes in groups per reader. Command execution prepares all commands with the event-handler flag
 * set, then moves through them in stages and finally writes output arguments under a separate
 * write lock. Many small private state classes carry the data these callbacks capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.Threading;

internal sealed partial class NodeLockSession : ICodabixNodeSession, ICodabixNodeLock, IDisposable {
  /// <summary>
  /// Every value of the node type enum, computed once when the class is first used.
  /// </summary>
  private static readonly CodabixNodeType[] allNodeTypes = System.Enum.GetValues<CodabixNodeType>();
  private readonly NodeStore store;
  /// <summary>
  /// Shared by the root level entered in the constructor and by every EnterAccessLevel call, since
  /// each passes this same stack to CodabixNodeLockAccessLevelContext.Enter.
  /// </summary>
  private readonly Stack<CodabixNodeLockAccessLevel> accessLevelStack;
  private readonly CodabixNodeLockAccessLevelContext rootAccessLevelContext;
  private readonly CodabixNodeLockMode mode;
  /// <summary>
  /// Stays null until a transaction is started; BeginTransaction reuses it when set, and
  /// PropertyChangeNotifier.RaiseChanged adds its change records to it.
  /// </summary>
  private NodeLockTransaction transaction = null;
  private readonly Stack<NodeLockWrapper> wrapperStack = new Stack<NodeLockWrapper>();
  private bool disposed = false;
  /// <summary>
  /// While set, ReadNodeValues, ReadNodeValuesAsync, WriteNodeValues, WriteNodeValuesAsync,
  /// ExecuteAsync and ExecuteNodeCommandsAsync refuse to run and throw InvalidOperationException.
  /// </summary>
  private bool callbackActive = false;
  /// <summary>
  /// Each action is paired with the access level it was queued under; both lists start as null.
  /// </summary>
  private List<(Action, CodabixNodeLockAccessLevel)> scheduledActions = null;
  private List<(Action, CodabixNodeLockAccessLevel)> pendingActions = null;

  /// <summary>
  /// The stack must be created before Enter runs, because Enter pushes the initial access level
  /// onto it.
  /// </summary>
  public NodeLockSession(NodeStore store, CodabixNodeLockMode mode, CodabixNodeLockAccessLevel accessLevel) {
    this.accessLevelStack = new Stack<CodabixNodeLockAccessLevel>();
    this.store = store;
    this.mode = mode;
    this.rootAccessLevelContext = CodabixNodeLockAccessLevelContext.Enter(this.accessLevelStack, accessLevel);
  }

  public CodabixNodeLockMode Mode { get { return this.mode; } }
  /// <summary>
  /// True while the current context is inside an event handler, where ReadNodeValuesWithCallback
  /// throws instead of running.
  /// </summary>
  public bool ScheduleActionRequired { get { return NodeStore.IsInEventHandler(); } }
  /// <summary>
  /// Writes only need scheduling when both conditions hold, so inside an event handler that the
  /// store allows to write, direct writes are still possible.
  /// </summary>
  public bool ScheduleActionRequiredForWritingValues { get { return (NodeStore.IsInEventHandler() && !NodeStore.CanWriteInEventHandler()); } }

  public void Dispose() {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// With FindAllRecorded set and an identifier value that is a sequence of ids, walks that path
  /// from the root one id at a time, collects the identifiers along the way, and wraps the final
  /// node in a VirtualNode. Every other case is handed to FindNodeInTree on the root node.
  /// </summary>
  public ICodabixNode FindNode(CodabixNodeQueryIdentifier identifier, CodabixFindNodeOptions options) {
    this.ThrowIfDisposed();
    if (options.IsSet(CodabixFindNodeOptions.FindAllRecorded)) {
      // The as cast yields null for any value that is not a sequence of longs, and such a value
      // falls through to the ordinary tree search below.
      IEnumerable<long> path = identifier.Value as IEnumerable<long>;
      if (path != null) {
        var identifiers = new List<CodabixNodeIdentifier>();
        var node = this.store.GetRootNode();
        foreach (var item in path) {
          CodabixNodePath nodePath;
          // For a path of [5, 12], two steps run: the first from the root and the second from the
          // node it returns. The last argument is true unless FindAllExisting is also set, and the
          // nodePath output is not used.
          node = node.FindInVirtualPath(item, out nodePath, identifiers, !options.IsSet(CodabixFindNodeOptions.FindAllExisting));
          if (node == null) {
            // Any missing step ends the walk, and no partial node is returned.
            return null;
          }
        }
        return new VirtualNode(this.store, node, new CodabixNodeIdentifierReadOnlyCollection(identifiers));
      }
    }
    return this.store.GetRootNode().FindNodeInTree(identifier, options);
  }

  /// <summary>
  /// Starts the synchronous command run with completion.Complete as its callback, then awaits that
  /// signal while the session's lock is suspended.
  /// </summary>
  public async Task ExecuteNodeCommandsAsync(CodabixNodeQueryIdentifier identifier, IEnumerable<CodabixNodeArgument> inputArguments, IEnumerable<CodabixNodeArgument> outputArguments) {
    var completion = new CommandCompletion();
    this.ThrowIfDisposed();
    NodeStore.ThrowIfInEventHandler();
    if (this.callbackActive) {
      throw new System.InvalidOperationException(StringTable.GetString2(-1202444451));
    }

    // RunContinuationsAsynchronously keeps the rest of this method from running inline on the
    // thread that completes the source.
    completion.completionSource = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    this.ExecuteNodeCommands(identifier, inputArguments, outputArguments, completion.Complete);

    // Suspended only after the run has started, so the start happens under the lock. The finally
    // block resumes the lock whether the awaited task succeeds or throws.
    this.store.SuspendLock(this);
    try {
      await completion.completionSource.Task;
    } finally {
      await this.store.ResumeLockAsync(this);
    }
  }

  /// <summary>
  /// Runs a caller-supplied asynchronous action with this session's lock suspended, and takes the
  /// lock back in the finally block even if the action throws.
  /// </summary>
  public async Task ExecuteAsync(Func<Task> action) {
    this.ThrowIfDisposed();
    NodeStore.ThrowIfInEventHandler();
    if (this.callbackActive) {
      throw new System.InvalidOperationException(StringTable.GetString2(-1202444295));
    }
    if (NodeStore.IsInEventHandler()) {
      throw new System.InvalidOperationException(StringTable.GetString2(-1202444354));
    }
    this.store.SuspendLock(this);
    try {
      await action();
    } finally {
      await this.store.ResumeLockAsync(this);
    }
  }

  /// <summary>
  /// Blocking read. It starts the callback read, suspends the lock and waits on a semaphore whose
  /// count starts at zero; the values the callback stored in state are then returned.
  /// </summary>
  public IReadOnlyList<CodabixNodeValue> ReadNodeValues(IEnumerable<ICodabixNode> nodes, int? maxAge) {
    var state = new ReadState();
    this.ThrowIfDisposed();
    if (this.callbackActive) {
      throw new System.InvalidOperationException(StringTable.GetString2(-1202443926));
    }
    state.values = null;
    // The barrier here and the one before the return keep the callback thread's write of
    // state.values in order with this thread's read of it.
    System.Threading.Thread.MemoryBarrier();
    state.syncLock = new object();
    state.completion = new SemaphoreSlim(0);
    try {
      this.ReadNodeValuesWithCallback(nodes, maxAge, state.OnValuesRead);
      // When every node is served from cache, ReadNodeValuesWithCallback calls the callback before
      // it returns. A counting semaphore keeps that early release, so Wait then returns at once.
      this.store.SuspendLock(this);
      state.completion.Wait();
      this.store.ResumeLock(this);
    } finally {
      // Disposal takes the same lock object as state, so it cannot overlap other code that holds
      // that lock.
      lock (state.syncLock) {
        state.completion.Dispose();
      }
    }
    System.Threading.Thread.MemoryBarrier();
    return state.values;
  }

  /// <summary>
  /// Awaiting read that uses the source's SetResult as the callback. If all values came from cache,
  /// the result is already set before the lock is suspended.
  /// </summary>
  public async Task<IReadOnlyList<CodabixNodeValue>> ReadNodeValuesAsync(IEnumerable<ICodabixNode> nodes, int? maxAge) {
    this.ThrowIfDisposed();
    NodeStore.ThrowIfInEventHandler();
    if (this.callbackActive) {
      throw new System.InvalidOperationException(StringTable.GetString2(-1202444498));
    }

    var completion = new TaskCompletionSource<IReadOnlyList<CodabixNodeValue>>(TaskCreationOptions.RunContinuationsAsynchronously);
    this.ReadNodeValuesWithCallback(nodes, maxAge, completion.SetResult);
    
    this.store.SuspendLock(this);
    try {
      return await completion.Task;
    } finally {
      await this.store.ResumeLockAsync(this);
    }
  }

  public IReadOnlyList<CodabixNodeValueStatus?> WriteNodeValues(params CodabixWriteNodeValueTuple[] values) {
    // The cast selects the IEnumerable overload. Without it the array would bind again to this
    // params method and call it forever.
    return this.WriteNodeValues((IEnumerable<CodabixWriteNodeValueTuple>)values);
  }

  public Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteNodeValuesAsync(params CodabixWriteNodeValueTuple[] values) {
    // The cast selects the IEnumerable overload instead of calling this params method again.
    return this.WriteNodeValuesAsync((IEnumerable<CodabixWriteNodeValueTuple>)values);
  }

  public void WriteNodeValuesScheduled(params CodabixWriteNodeValueTuple[] values) {
    this.WriteNodeValuesScheduled(values, CodabixWriteNodeValueMode.Normal);
  }

  public void WriteNodeValuesScheduled(IEnumerable<CodabixWriteNodeValueTuple> values, CodabixWriteNodeValueMode writeMode = CodabixWriteNodeValueMode.Normal) {
    this.ThrowIfDisposed();
    // Passes no completion callback, so results are never reported back. A value that is already a
    // read-only list is passed through, and any other sequence is copied with ToList.
    this.store.WriteValues(values as IReadOnlyList<CodabixWriteNodeValueTuple> ?? values.ToList(), null, writeMode);
  }

  /// <summary>
  /// Writes values and reports the results to the caller's callback. The callback is required and
  /// checked first, even before the disposed check.
  /// </summary>
  public void WriteNodeValuesWithCallback(IEnumerable<CodabixWriteNodeValueTuple> values, CodabixWriteValuesCompletedDelegate callback) {
    var state = new WriteCallbackState();
    state.session = this;
    state.completed = callback;
    Lorvirix.Guard.DenyNull(state.completed, StringTable.GetString2(-1202443982), false);
    this.ThrowIfDisposed();
    this.ThrowIfRollingBack();
    // Captures the access level in force at call time, so the OnValuesWritten handler has it
    // available when it runs later.
    state.accessLevel = this.GetAccessLevel();
    this.store.WriteValues(values as IReadOnlyList<CodabixWriteNodeValueTuple> ?? values.ToList(), state.OnValuesWritten, CodabixWriteNodeValueMode.Normal);
  }

  /// <summary>
  /// Blocking write that follows the same suspend-and-wait pattern as ReadNodeValues. The results
  /// are read inside the try block, before the semaphore is disposed.
  /// </summary>
  public IReadOnlyList<CodabixNodeValueStatus?> WriteNodeValues(IEnumerable<CodabixWriteNodeValueTuple> values) {
    var state = new SyncWriteState();
    this.ThrowIfDisposed();
    this.ThrowIfRollingBack();
    if (this.callbackActive) {
      throw new System.InvalidOperationException(StringTable.GetString2(-1202443837));
    }
    state.syncLock = new object();
    state.completion = new SemaphoreSlim(0);
    try {
      state.results = null;
      this.store.WriteValues(values as IReadOnlyList<CodabixWriteNodeValueTuple> ?? values.ToList(), state.OnValuesWritten, CodabixWriteNodeValueMode.Normal);
      this.store.SuspendLock(this);
      state.completion.Wait();
      this.store.ResumeLock(this);
      // Makes sure the results stored by the completion callback are read after the wait and not
      // earlier.
      System.Threading.Thread.MemoryBarrier();
      return state.results;
    } finally {
      lock (state.syncLock) {
        state.completion.Dispose();
      }
    }
  }

  /// <summary>
  /// Awaiting write. SetResult on the source becomes the store's completion callback, and the lock
  /// is resumed in the finally block.
  /// </summary>
  public async Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteNodeValuesAsync(IEnumerable<CodabixWriteNodeValueTuple> values) {
    this.ThrowIfDisposed();
    NodeStore.ThrowIfInEventHandler();
    this.ThrowIfRollingBack();
    if (this.callbackActive) {
      throw new System.InvalidOperationException(StringTable.GetString2(-1202444165));
    }

    var completion = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>(TaskCreationOptions.RunContinuationsAsynchronously);
    this.store.WriteValues(values as IReadOnlyList<CodabixWriteNodeValueTuple> ?? values.ToList(), completion.SetResult, CodabixWriteNodeValueMode.Normal);
    this.store.SuspendLock(this);
    try {
      return await completion.Task;
    } finally {
      await this.store.ResumeLockAsync(this);
    }
  }

  /// <summary>
  /// Reads values for the given nodes and passes one result array, in input order, to the callback.
  /// Cached values are placed directly, and the other nodes are read in groups, one group per key
  /// of reader and number.
  /// </summary>
  public void ReadNodeValuesWithCallback(IEnumerable<ICodabixNode> nodes, int? maxAge, CodabixReadValuesCompletedDelegate callback) {
    var request = new ReadRequestState();
    // maxAge is carried on in the depth field of the request.
    request.depth = maxAge;
    request.session = this;
    request.callback = callback;
    Lorvirix.Guard.DenyNull(nodes, StringTable.GetString2(-1202369220), false);
    this.ThrowIfDisposed();
    // Taken before the license test and the access checks, so this time marks the moment the
    // request arrived.
    request.startedUtc = DateTime.UtcNow;

    Codabix.Engine.CodabixEngine.TestLicense();

    this.ThrowIfSuspended();
    if (NodeStore.IsInEventHandler()) {
      throw new System.InvalidOperationException(StringTable.GetString2(-1202443894));
    }
    request.accessLevel = this.GetAccessLevel();
    // The ??= assignment creates the selector delegate once, keeps it in a static field and reuses
    // it on every later call.
    TreeNode[] resolvedNodes = nodes.Select(DelegateCache.nodeSelector ??= new Func<ICodabixNode, TreeNode>(DelegateCache.Instance.SelectNode)).ToArray();
    for (int i = 0; i < resolvedNodes.Length; i++) {
      var node = resolvedNodes[i];
      if (node.IsDetached()) {
        throw new System.Exception(StringTable.GetString2(-1202443710));
      }
      // Links are replaced by their targets, so both the access check and the value refer to the
      // resolved node. For a link L to node N, slot i gets N's value.
      resolvedNodes[i] = node = node.ResolveLink();
      this.DemandAccess(node.GetOperationAccess(), CodabixNodeOperationAccess.ReadAllAttributes, node);
    }
    Dictionary<(ICodabixNodeReader, int), List<(TreeNode, List<int>)>> readerGroups;
    List<(int, TreeNode)> cachedNodes;
    (readerGroups, cachedNodes) = this.GroupByReader(resolvedNodes, request.NeedsRead, true);
    // Each reader group is counted as one unit of completion, whatever number of nodes it holds.
    request.totalCount = readerGroups.Count;
    request.completedCount = 0;
    // One slot per input position. Group entries pair each node with a list of int indexes into
    // this array.
    request.results = new CodabixNodeValue[resolvedNodes.Length];
    foreach (var (index, cachedNode) in cachedNodes) {
      request.results[index] = cachedNode.GetStoredValue();
    }
    if (readerGroups.Count > 0) {
      foreach (var group in readerGroups) {
        var completion = new ReadCompletionState();
        completion.request = request;
        completion.entry = group;
        // Each group is dispatched under the Upgradable level, and that level is left when the
        // using block ends, so the level the caller sees afterwards is unchanged.
        using (this.EnterAccessLevel(CodabixNodeLockAccessLevel.Upgradable)) {
          CodabixTaskFactory.WrapCallContextChange(new Action(completion.ReadGroup));
        }
      }
    } else {
      // Without reader groups, the callback runs right here, synchronously and before the method
      // returns; a null callback is skipped.
      request.callback?.Invoke(request.results);
    }
  }

  /// <summary>
  /// Builds a subscription from the given nodes while the store's lock is held. Detached nodes,
  /// nodes of another store and folder-type nodes are rejected, and links are resolved before the
  /// nodes are added.
  /// </summary>
  public ICodabixNodeSubscription SubscribeNodes(IEnumerable<ICodabixNode> nodes, int? interval = null, bool flag = false) {
    Lorvirix.Guard.DenyNull(nodes, StringTable.GetString2(-1202369220), false);
    this.ThrowIfDisposed();
    this.store.ThrowIfLockNotHeld();
    List<(TreeNode, TreeNode)> pairs = new List<(TreeNode, TreeNode)>();
    foreach (var item in nodes) {
      var node = NodeResolver.GetTreeNode(item);
      if (node.IsDetached()) {
        throw new System.ArgumentException(StringTable.GetString2(-1202443653) + node);
      }
      if (!this.store.ContainsNode(node)) {
        throw new System.ArgumentException(StringTable.GetString2(-1202443741) + this.store + StringTable.GetString2(-1202379972));
      }
      if (node.GetNodeType().IsFolderNode()) {
        throw new System.ArgumentException(StringTable.GetString2(-1202443577) + node.GetNodeType() + StringTable.GetString2(-1202375086) + node);
      }
      var original = node;
      node = node.ResolveLink();
      // Reference comparison keeps any overridden equality out of the check. The original is kept
      // only when the node was a link, and null marks a direct node.
      if ((object)original == (object)node) {
        original = null;
      }
      pairs.Add((node, original));
    }
    var subscription = new NodeSubscription();
    subscription.SetInterval(interval);
    subscription.SetForceUpdate(flag);
    subscription.SetStore(this.store);
    this.AddToSubscription(subscription, pairs);
    return subscription;
  }

  /// <summary>
  /// Removes every node from an active subscription of this store, then marks the subscription
  /// inactive.
  /// </summary>
  public void UnsubscribeNodes(ICodabixNodeSubscription subscription) {
    Lorvirix.Guard.DenyNull(subscription, StringTable.GetString2(-1202443540), false);
    this.ThrowIfDisposed();
    this.store.ThrowIfLockNotHeld();
    // This cast throws InvalidCastException for subscription objects that are not NodeSubscription
    // instances.
    var nodeSubscription = (NodeSubscription)subscription;
    if (!nodeSubscription.IsActive()) {
      throw new System.ArgumentException(StringTable.GetString2(-1202443647));
    }
    if ((object)nodeSubscription.GetStore() != (object)this.store) {
      throw new System.ArgumentException(StringTable.GetString2(-1202443606));
    }
    // ToArray takes a snapshot of the node list before ChangeSubscription runs. The false argument
    // selects removal, where SubscribeNodes goes through AddToSubscription instead.
    this.ChangeSubscription(nodeSubscription, nodeSubscription.NodeList.ToArray(), false);
    nodeSubscription.SetActive(false);
  }

  public void DeleteType(CodabixType type) {
    var deletion = new TypeDeletion();
    deletion.type = type;
    deletion.session = this;
    // The deletion work runs through RunTreeChange, with the type and this session captured in the
    // TypeDeletion state object.
    this.RunTreeChange(new Action(deletion.Run));
  }

  public void LinkNode(CodabixNodeQueryIdentifier source, CodabixNodeQueryIdentifier target) {
    this.LinkNodeCore(source, target, true);
  }

  public void MoveNodes(IEnumerable<ICodabixNode> nodes, ICodabixNode target) {
    // One of the two overloads: here the target node is given and the index is null, while the
    // index overload does the reverse.
    this.MoveNodesCore(nodes, null, NodeResolver.GetTreeNode(target));
  }

  public void MoveNodes(IEnumerable<ICodabixNode> nodes, int index) {
    this.MoveNodesCore(nodes, index, null);
  }

  /// <summary>
  /// Runs every command attached to a command node. It resolves the node, checks execute access,
  /// builds the input and output argument lists, prepares each command, and then starts a staged
  /// run whose end calls onCompleted.
  /// </summary>
  public void ExecuteNodeCommands(CodabixNodeQueryIdentifier identifier, IEnumerable<CodabixNodeArgument> inputArguments, IEnumerable<CodabixNodeArgument> outputArguments, Action<Exception> onCompleted = null) {
    var execution = new CommandExecution();
    execution.session = this;
    execution.onError = onCompleted;
    this.ThrowIfDisposed();
    Codabix.Engine.CodabixEngine.TestLicense();

    var commandNode = this.store.QueryNode(QueryIdentifierConverter.Normalize(identifier), false);
    if (commandNode == null) {
      throw new System.ArgumentException(StringTable.GetString2(-1202443422) + identifier + StringTable.GetString2(-1202387378));
    }
    // A link is followed, so the type check and the access check both apply to the resolved node.
    commandNode = commandNode.ResolveLink();
    if ((commandNode.GetNodeType() != CodabixNodeType.Command)) {
      throw new System.ArgumentException(StringTable.GetString2(-1202443506));
    }
    this.DemandAccess(commandNode.GetOperationAccess(), CodabixNodeOperationAccess.ExecuteCommand, commandNode);
    execution.commands = new List<ICodabixNodeCommand>(commandNode.GetCommands());
    var inputPairs = new List<(CodabixNodeArgument, TreeNode)>();
    execution.argumentPairs = new List<(CodabixNodeArgument, TreeNode)>();
    // Pass 0 fills the local inputPairs list and pass 1 fills execution.argumentPairs. FinishAsync
    // later reads argumentPairs to write values back to output nodes.
    for (int i = 0; i < 2; i++) {
      // The two folder names come from the string table. A missing folder leaves that list empty.
      TreeNode argumentFolder = commandNode.FindChild(i == 0 ? StringTable.GetString2(-1202370247) : StringTable.GetString2(-1202370112), false);
      var targetPairs = ((i == 0) ? inputPairs : execution.argumentPairs);
      var provided = i == 0 ? inputArguments : outputArguments;
      var providedArray = ((provided as CodabixNodeArgument[]) ?? provided.ToArray());
      if ((argumentFolder != null)) {
        foreach (var argumentNode in argumentFolder.GetChildren().Where(DelegateCache.nodeFilter ??= new Func<TreeNode, bool>(DelegateCache.Instance.IsArgumentNode))) {
          var capture = new NodeCapture();
          capture.node = argumentNode;
          var argument = providedArray.Where(capture.MatchesNode).FirstOrDefault();
          // An argument the caller supplied with a matching node is paired with a null node.
          // Otherwise a default argument is built from the node's name, value type, path and
          // stored value, and paired with that node.
          if ((argument != null)) {
            targetPairs.Add((argument, null));
          } else {
            // The ?. operator gives a null default value when the node has no stored value.
            var created = new CodabixNodeArgument(capture.node.GetName(), capture.node.GetValueType(), capture.node.GetPath(), capture.node.GetStoredValue()?.Value);
            targetPairs.Add((created, capture.node));
          }
        }
      }
    }
    execution.context = new CodabixNodeCommandContext(commandNode,
      Codabix.Collections.Specialized.ReadOnlyListExtensions.SelectList(inputPairs, DelegateCache.argumentSelector ??= new Func<(CodabixNodeArgument, TreeNode), CodabixNodeArgument>(DelegateCache.Instance.SelectArgument)),
      Codabix.Collections.Specialized.ReadOnlyListExtensions.SelectList(execution.argumentPairs, DelegateCache.pairArgumentSelector ??= new Func<(CodabixNodeArgument, TreeNode), CodabixNodeArgument>(DelegateCache.Instance.SelectPairArgument)));
    bool wasScheduling = NodeStore.IsInEventHandler();
    // Prepare runs with the event-handler flag forced on. The earlier flag is restored in finally,
    // so a nested call keeps its caller's state even if Prepare throws.
    NodeStore.SetInEventHandler(true);
    try {
      foreach (ICodabixNodeCommand command in execution.commands) {
        command.Prepare(execution.context);
      }
    } finally {
      NodeStore.SetInEventHandler(wasScheduling);
    }
    // Balanced by the EndOperation call at the end of CommandExecution.FinishAsync.
    this.store.GetBackgroundTracker().BeginOperation();
    execution.succeeded = false;
    execution.stage = 0;
    // Starts the staged run at stage 0 with succeeded cleared. Later stages go through Advance, as
    // CommandInvoker.RunAsync shows.
    execution.Advance(null);
  }

  /// <summary>
  /// Nested calls share the current transaction. Each call still gets its own NodeLockScope wrapper
  /// around it.
  /// </summary>
  public ICodabixNodeLockTransaction BeginTransaction() {
    this.ThrowIfDisposed();
    NodeLockTransaction current;
    if (this.transaction != null) {
      current = this.transaction;
    } else {
      current = this.StartTransaction();
    }
    return new NodeLockScope(current);
  }

  public CodabixNodeLockAccessLevelContext EnterAccessLevel(CodabixNodeLockAccessLevel accessLevel) {
    return CodabixNodeLockAccessLevelContext.Enter(this.accessLevelStack, accessLevel);
  }

  private sealed partial class ReadState {
    /// <summary>
    /// Set by the read callback and returned by ReadNodeValues after the wait and the memory
    /// barrier.
    /// </summary>
    public IReadOnlyList<CodabixNodeValue> values;
    /// <summary>
    /// Locked while the semaphore is disposed.
    /// </summary>
    public object syncLock;
    public SemaphoreSlim completion;
  }

  /// <summary>
  /// Pairs a subscription with root nodes, node-and-link pairs and change state.
  /// </summary>
  private sealed class SubscriptionState {
    public (NodeSubscription, IEnumerable<TreeNode>) rootNodes;
    public IEnumerable<(TreeNode, TreeNode)> pairs;
    public ChangeNotifyState filterState;
  }

  private sealed class ChangeTracker {
    /// <summary>
    /// Per changed node, a flag and an optional int.
    /// </summary>
    public Dictionary<TreeNode, (bool, int?)> changedNodes;
    public Func<(TreeNode, List<int>), (ICodabixNode, int?, bool)> changeSelector;
  }

  private sealed class NodeIdHolder {
    public long nodeId;
  }

  private sealed class NodeWithCache {
    public TreeNode node;
    public LinkContext cache;
  }

  private sealed class NodeStructureRequest {
    public CodabixNodeQueryIdentifier queryId;
    public NodeLockSession session;
    public CodabixNodeStructure structure;
    public bool includeChildren;
  }

  private sealed class BinaryPayload {
    public ReadOnlyMemory<byte> data;
    public NodeGroupState nodeGroup;
  }

  private sealed partial class CommandCompletion {
    public System.Threading.Tasks.TaskCompletionSource completionSource;
  }

  private sealed class SubscriptionRegistration {
    public NodeSubscription subscription;
    public List<(TreeNode, TreeNode)> pairs;
    public ChangeNotifyState filterState;
  }

  private sealed class SubscriptionFilter {
    public NodeSubscription subscription;
    public Dictionary<TreeNode, (bool, int?)> changedNodes;
    public Func<(TreeNode, List<int>), (ICodabixNode, int?, bool)> includeSelector;
    public Func<(TreeNode, List<int>), (ICodabixNode, int?, bool)> excludeSelector;
  }

  private sealed partial class TypeDeletion {
    public CodabixType type;
    public NodeLockSession session;
    public Func<TreeNode, bool> filter;
    public Action onDeleted;
  }

  private sealed class LinkContext {
    public TreeNode node;
    public List<Action> callbacks;
    public List<TreeNode> nodes;
    public List<(long, long)> ranges;
    public List<TreeNode> children;
    public MoveRequest state;
  }

  private sealed class MoveContext {
    public List<(string, object)> valuePairs;
    public TreeNode sourceNode;
    public TreeNode targetNode;
    public long position;
    public Guid id;
    public List<TreeNode> movedNodes;
    public StructureCopyState structureState;
  }

  private sealed class ValueComparison {
    public (CodabixNodeValue, CodabixNodeValue, double?) values;
    public NodeGroupState session;
  }

  private sealed partial class SyncWriteState {
    public object syncLock;
    public SemaphoreSlim completion;
    public IReadOnlyList<CodabixNodeValueStatus?> results;
  }

  private sealed class NodeOperationState {
    public TreeNode node;
    public TreeTraversalState traversal;
  }

  private sealed class TypeFieldState {
    public CodabixType type;
    public long position;
    public FieldListState traversal;
  }

  private sealed partial class NodeCapture {
    public TreeNode node;
  }

  private sealed class ChildCountState {
    public int count;
    public LinkContext cache;
  }

  private sealed class PathBuilderState {
    public int depth;
    public int index;
    public StringBuilder builder;
    public List<(string, object)> parts;
    public long position;
    public NodeChangeState traversal;
  }

  private sealed class NodeHolder {
    public TreeNode node;
  }

  private sealed class AccessScopeState {
    public CodabixNodeLockAccessLevelContext context;
    public NodeLockSession session;
    public NodeLockWrapper operation;
  }

  private sealed class ChangeNotifyState {
    public TreeNode parent;
    public TreeNode previous;
    public TreeNode next;
    public TreeNode current;
    public List<Action> callbacks;
    public CodabixNodeValue oldValue;
    public CodabixNodeValue newValue;
    public NodeQueryPair queryState;
    public Func<(TreeNode, TreeNode), bool> filter;
  }

  private struct KeyListEntry {
    public KeyValuePair<TreeNode, List<int>> entry;
  }

  private sealed class MergeState {
    public TreeNode first;
    public TreeNode second;
    public List<TreeNode> nodes;
    /// <summary>
    /// Path-building state shared with this merge.
    /// </summary>
    public PathBuildState queryState;
  }

  private sealed class MoveRequest {
    public IEnumerable<ICodabixNode> nodes;
    public int? index;
    public NodeLockSession session;
    public TreeNode target;
    public Func<TreeNode, bool> filter;
  }

  private sealed class StructureCopyState {
    public NodeLockSession session;
    public CodabixNodeStructure structure;
    public bool includeChildren;
    public Func<TreeNode, bool> filter;
  }

  /// <summary>
  /// Raises one property change: it calls the handler, then fires events and records changes for
  /// the node and for the grouped nodes.
  /// </summary>
  private sealed class PropertyChangeNotifier<T> {
    public Action<T> handler;
    public Action<T> fallbackHandler;
    public T newValue;
    public CodabixNodeProperty? property;
    public CodabixNodeProperty? childProperty;
    public T oldValue;
    public NodeGroupState group;

    internal void RaiseChanged() {
      // The handler takes precedence, and the fallback is used only when the handler is null.
      Action<T> action = this.handler ?? this.fallbackHandler;
      action?.Invoke(this.newValue);
      // The session is reached through the group's NodeChangeState, whose NodeStructureRequest
      // holds the NodeLockSession.
      NodeLockSession session = this.group.scope.session.session;
      if (this.property.HasValue) {
        // When a child property is also given, the property event goes to the scope's next node;
        // otherwise it goes to the scope's own node.
        TreeNode target = this.childProperty.HasValue ? this.group.scope.next : this.group.scope.node;
        target.RaisePropertyChanged(new CodabixNodePropertyChangedEventArgs(session, this.property.Value, this.oldValue, this.newValue));
        var change = new CodabixNodePropertyChange(target, this.property.Value, this.oldValue, this.newValue);
        // The session must have a transaction at this point, because transaction is dereferenced
        // with no null check.
        session.transaction.GetChanges().Add(change);
        session.store.RaiseNodeChanged(change);
      }
      if (this.childProperty.HasValue) {
        var args = new CodabixNodePropertyChangedEventArgs(session, this.childProperty.Value, this.oldValue, this.newValue);
        // One event-args object is shared by all grouped nodes, but each node gets its own change
        // record in the transaction and in the store event.
        foreach (TreeNode node in this.group.nodes) {
          node.RaisePropertyChanged(args);
          var change = new CodabixNodePropertyChange(node, this.childProperty.Value, this.oldValue, this.newValue);
          session.transaction.GetChanges().Add(change);
          session.store.RaiseNodeChanged(change);
        }
      }
    }
  }

  private sealed class TreeTraversalState {
    public Stack<TreeNode> pendingNodes;
    public Stack<TreeNode> visitedNodes;
    public List<TreeNode> resultNodes;
    public List<TreeNode> removedNodes;
    public ChangeNotifyState filterState;
    public Action<TreeNode> onVisit;
    public Action<TreeNode> onLeave;
  }

  private sealed class FieldListState {
    public NodeLockSession session;
    public CodabixType type;
    public IReadOnlyList<CodabixTypeField> fields;
  }

  private sealed partial class CommandExecution {
    public int stage;
    public List<ICodabixNodeCommand> commands;
    public CodabixNodeCommandContext context;
    public bool succeeded;
    public NodeLockSession session;
    public List<(CodabixNodeArgument, TreeNode)> argumentPairs;
    public Action<Exception> onError;

    /// <summary>
    /// Ends a command run. It marks the failure when no command executed, writes output argument
    /// values to their nodes under a new write lock, reports to onError and ends the background
    /// operation.
    /// </summary>
    internal async Task FinishAsync(bool asynchronous) {
      // succeeded is set only when some command passed CanExecute, so this exception appears only
      // when none ran.
      if (!this.succeeded) {
        this.context.Exception = new System.InvalidOperationException(StringTable.GetString2(-1202445640));
      }
      // A cached delegate decides which argument pairs count as outputs to write back.
      IEnumerable<(CodabixNodeArgument, TreeNode)> outputs = this.argumentPairs.Where(DelegateCache.argumentFilter ??= new Func<(CodabixNodeArgument, TreeNode), bool>(DelegateCache.Instance.IsOutputArgument));
      if (outputs.Any()) {
        ICodabixNodeLock nodeLock;
        if (asynchronous) {
          // The flag selects between awaiting the write lock and blocking until it is granted.
          nodeLock = await this.session.store.EnterLockAsync(CodabixNodeLockMode.Write, CodabixNodeLockAccessLevel.Write);
        } else {
          nodeLock = this.session.store.EnterLock(CodabixNodeLockMode.Write, CodabixNodeLockAccessLevel.Write);
        }
        using (nodeLock) {
          var writes = new List<CodabixWriteNodeValueTuple>();
          foreach (var output in outputs) {
            CodabixNodeValue value;
            try {
              value = new CodabixNodeValue(output.Item1.Value);
            } catch (Exception ex) when (Lorvirix.ExceptionExtensions.CanCatch(ex)) {
              // A value that cannot be built becomes a Bad-status value carrying the exception
              // message, so the other outputs are still written.
              value = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
            }
            writes.Add(new CodabixWriteNodeValueTuple(output.Item2, value, null, CodabixWriteNodeValueOption.None, CodabixWriteNodeValueOption.None));
          }
          try {
            nodeLock.WriteNodeValuesScheduled(writes, CodabixWriteNodeValueMode.Normal);
          } catch (Exception ex) when (Lorvirix.ExceptionExtensions.CanCatch(ex)) {
            CodabixRuntimeLog.LogWarning(StringTable.GetString2(-1202445457));
            // After a batch failure each write is retried alone. With three outputs, a failing one
            // is logged by node name while the other two still get through.
            foreach (var write in writes) {
              try {
                nodeLock.WriteNodeValuesScheduled(write);
              } catch (Exception writeException) when (Lorvirix.ExceptionExtensions.CanCatch(writeException)) {
                CodabixRuntimeLog.LogWarning(StringTable.GetString2(-1202445350) + write.Node.Name + StringTable.GetString2(-1202445431) + writeException.Message);
              }
            }
          }
          // Reports context.Exception to the callback, which is null when the run succeeded. This
          // happens while the write lock is still held.
          this.onError?.Invoke(this.context.Exception);
        }
      } else {
        this.onError?.Invoke(this.context.Exception);
      }
      // Balances BeginOperation from ExecuteNodeCommands. This call is reached on both branches
      // above.
      this.session.store.GetBackgroundTracker().EndOperation();
    }
  }

  private sealed class RangeState {
    public int first;
    public int last;
    public NodeWithCache nodeState;
  }

  private sealed class NodeChangeState {
    public TreeNode node;
    public string name;
    public List<TreeNode> children;
    public TreeNode parent;
    public long position;
    public TreeNode previous;
    public TreeNode next;
    public bool isDirty;
    public byte[] payload;
    public NodeStructureRequest session;
  }

  private sealed class SingleNodeHolder {
    public TreeNode node;
  }

  private sealed class ActionHolder {
    public Action action;
  }

  private sealed class CountEntry {
    public KeyValuePair<TreeNode, long> entry;
    public long count;
    public ChildCountState state;
  }

  private sealed class CommandInvoker {
    public ICodabixNodeCommand command;
    public ICodabixNodeAsyncCommand asyncCommand;
    public Func<bool, Task> canExecuteAsync;
    public CommandExecution execution;

    /// <summary>
    /// A null command marks the end of the command list and finishes the run. A command that fails
    /// CanExecute is skipped and leaves succeeded unchanged.
    /// </summary>
    internal async Task InvokeAsync(bool asynchronous) {
      if (this.command == null) {
        await this.execution.FinishAsync(asynchronous);
        return;
      }
      if (!this.command.CanExecute(this.execution.context)) {
        return;
      }
      // Set before execution, so a command that throws still counts as run. Its exception is
      // stored in the context instead of being thrown.
      this.execution.succeeded = true;
      try {
        if (this.asyncCommand != null) {
          await this.asyncCommand.ExecuteAsync(this.execution.context);
        } else {
          this.command.Execute(this.execution.context);
        }
      } catch (Exception ex) when (Lorvirix.ExceptionExtensions.CanCatch(ex)) {
        this.execution.context.Exception = ex;
      }
    }

    /// <summary>
    /// Runs the first step, then asks Advance for each next step until it returns null.
    /// </summary>
    internal async Task RunAsync() {
      Func<bool, Task> step = this.canExecuteAsync;
      do {
        await step(true);
      } while ((step = this.execution.Advance(true)) != null);
    }
  }

  private sealed class CommandTarget {
    public CodabixNodeQueryIdentifier queryId;
    public NodeLockSession session;
  }

  private sealed class PropertyUpdateState {
    public CodabixNodeProperty property;
    public object oldValue;
    public object newValue;
    public NodeOperationState notifier;
  }

  private sealed partial class ReadRequestState {
    public int? depth;
    public DateTime startedUtc;
    public NodeLockSession session;
    public CodabixNodeLockAccessLevel accessLevel;
    public CodabixNodeValue[] results;
    /// <summary>
    /// Counts finished reader groups against totalCount, which holds one unit per group.
    /// </summary>
    public int completedCount;
    public int totalCount;
    public CodabixReadValuesCompletedDelegate callback;
  }

  private sealed class NodeGroupState {
    public List<TreeNode> nodes;
    public NodeChangeState scope;
  }

  [Serializable]
  private sealed partial class DelegateCache {
    /// <summary>
    /// Target object of the cached delegates below.
    /// </summary>
    public static readonly DelegateCache Instance = new DelegateCache();
    /// <summary>
    /// These static fields are filled lazily by ??= at their call sites and reused from then on.
    /// </summary>
    public static Func<TreeNode, long> nodeToLong;
    public static Func<ICodabixNode, TreeNode> nodeSelector;
    public static Func<(TreeNode, List<int>), TreeNode> pairToNode;
    public static Func<TreeNode, bool> nodeFilter;
    public static Func<(CodabixNodeArgument, TreeNode), CodabixNodeArgument> argumentSelector;
    public static Func<(CodabixNodeArgument, TreeNode), CodabixNodeArgument> pairArgumentSelector;
    public static Func<(CodabixNodeArgument, TreeNode), bool> argumentFilter;
    public static Func<(TreeNode, List<int>), TreeNode> listPairToNode;
    public static Func<(TreeNode, TreeNode), TreeNode> pairToNodePair;
    public static Func<TreeNode, (TreeNode, TreeNode)> nodeToPair;
    public static Func<ICodabixNode, TreeNode> nodeSelectorAlt;
    public static Func<TreeNode, bool> nodeFilterAlt;
  }

  private sealed class NodeQueryPair {
    public CodabixNodeQueryIdentifier queryId;
    public NodeLockSession session;
    public CodabixNodeQueryIdentifier parentQueryId;
    public bool isFolder;
  }

  private struct ReadCacheHolder {
    /// <summary>
    /// Reader groups keyed by reader and number, with each node paired with its list of result
    /// indexes.
    /// </summary>
    public Dictionary<(ICodabixNodeReader, int), List<(TreeNode, List<int>)>> cache;
  }

  private sealed class PathBuildState {
    public int depth;
    public List<string> names;
    public StringBuilder builder;
    public List<TreeNode> nodes;
    public NodeLockTransaction transaction;
    public CommandTarget queryState;
  }

  private sealed class NodeCursor {
    public TreeNode node;
    public TreeTraversalState traversal;
  }

  private sealed partial class ReadCompletionState {
    /// <summary>
    /// The single reader group that this completion state reads.
    /// </summary>
    public KeyValuePair<(ICodabixNodeReader, int), List<(TreeNode, List<int>)>> entry;
    public ReadRequestState request;
    public Action<Task> continuation;
  }

  private sealed class NodeChangeSet {
    public List<TreeNode> added;
    public List<TreeNode> removed;
    public NodeGroupState group;
  }

  private sealed class AccessScopeHolder {
  }

  private sealed partial class WriteCallbackState {
    public NodeLockSession session;
    public CodabixNodeLockAccessLevel accessLevel;
    public CodabixWriteValuesCompletedDelegate completed;
  }

  private static class ComparisonCache {
    /// <summary>
    /// A node comparison cached in a static field.
    /// </summary>
    public static Comparison<TreeNode> nodeComparison;
  }

}
