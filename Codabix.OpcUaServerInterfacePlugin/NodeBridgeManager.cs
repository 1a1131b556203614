/*
 * Exposes a tree of ICodabixNode objects as an OPC UA address space by deriving from
 * OpcNodeManager and pairing each OPC node with a NodeWrapper stored in its Tag. CreateNodes
 * builds the wrappers under a shared node-service lock and registers for NodeChangeCompleted.
 * IsNodeAccessible and Write check the wrapper's access groups against the session identity.
 * Reads, writes and monitored-item changes then go through an exclusive node-service lock. Write
 * and OnBeforeRead finish by adding the completion's Complete action to the shared WorkQueue,
 * setting QueueSignal for the worker thread and blocking on the completion's semaphore.
 * HistoryProvider serves history reads from the node service and rejects every modification.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Codabix;
using Codabix.IO;
using Codabix.Security;
using Codabix.Threading;
using Opc.UaFx;
using Opc.UaFx.Server;
using Lorvirix;

internal sealed partial class NodeBridgeManager : OpcNodeManager
{
    /// <summary>
    /// Source of the node service used for every lock, read, write, subscription and history query
    /// in this class.
    /// </summary>
    private readonly ServerChannelRuntime Runtime;
    private readonly ICodabixNode CodabixRootNode;
    /// <summary>
    /// When true, CreateNodes puts all nodes under one folder referenced from ObjectsFolder; when
    /// false, the root's children are referenced from ObjectsFolder directly.
    /// </summary>
    private readonly bool IsOwnFolder;
    /// <summary>
    /// Handed to OpcNominalNodeIdFactory, so it becomes the separator inside the node ids built by
    /// this manager.
    /// </summary>
    private readonly char Separator;
    /// <summary>
    /// Keyed by Codabix node; each key holds a list because one Codabix node may have more than one
    /// wrapper.
    /// </summary>
    private readonly Dictionary<ICodabixNode, List<NodeWrapper>> NodeWrappers;
    private readonly Stopwatch ChangeStopwatch;
    /// <summary>
    /// Holds every subscription created in OnMonitoredItemCreated or OnMonitoredItemModified;
    /// entries are removed again when the matching monitored item is deleted or modified.
    /// </summary>
    private readonly HashSet<ICodabixNodeSubscription> NodeSubscriptions;
    /// <summary>
    /// Shared with the worker thread and always accessed under lock(Queue); actions added here are
    /// followed by QueueSignal.Set.
    /// </summary>
    private readonly WorkQueue Queue;
    private readonly ManualResetEventSlim QueueSignal;
    /// <summary>
    /// The constructor creates this thread to run ProcessWorkQueue but does not start it.
    /// </summary>
    private readonly Thread WorkerThread;
    /// <summary>
    /// Assigned in CreateNodes; its Node stays null unless IsOwnFolder made an own folder.
    /// </summary>
    private NodeWrapper RootNode;
    /// <summary>
    /// Refreshed by UpdateUserGroups at the start of each IsNodeAccessible check.
    /// </summary>
    private ICodabixUserGroup[] UserGroups;

    public NodeBridgeManager(ServerChannelRuntime runtime, ICodabixNode rootNode, bool isOwnFolder, string namespaceUri, char separator)
        : base(namespaceUri, Array.Empty<string>())
    {
        this.Runtime = runtime;
        this.CodabixRootNode = rootNode;
        this.IsOwnFolder = isOwnFolder;
        this.Separator = separator;
        this.ChangeStopwatch = new Stopwatch();
        this.NodeWrappers = new Dictionary<ICodabixNode, List<NodeWrapper>>();
        this.NodeSubscriptions = new HashSet<ICodabixNodeSubscription>();
        this.Queue = new WorkQueue();
        this.QueueSignal = new ManualResetEventSlim();
        // The thread's delegate is bound to this instance, so the worker reads the same Queue and
        // QueueSignal that Write and OnBeforeRead use.
        this.WorkerThread = CodabixTaskFactory.CreateThread(new ThreadStart(this.ProcessWorkQueue));

        this.NodeIdFactory = new OpcNominalNodeIdFactory { Separator = separator };
        // A full fence, so the field writes above are visible to other threads, such as the
        // worker, before they can use this instance.
        Thread.MemoryBarrier();
    }

    /// <summary>
    /// Called by the OPC base to build the address space, and returns the top-level nodes to
    /// register. The wrapper tree is built while the shared node lock keeps the Codabix tree
    /// stable.
    /// </summary>
    protected override IEnumerable<IOpcNode> CreateNodes(OpcNodeReferenceCollection inverseReferences)
    {
        try
        {
            using (var nodeLock = this.Runtime.GetNodeService().EnterLock(CodabixNodeLockMode.Shared))
            {
                this.RootNode = new NodeWrapper(this.Runtime, this.CodabixRootNode);
                if (this.IsOwnFolder)
                {
                    var myRoot = new OpcFolderNode(new OpcName(StringLookup.Get(1063531325), this.DefaultNamespaceIndex))
                    {
                        Description = StringLookup.Get(1063527861),
                        Tag = this.RootNode
                    };
                    this.RootNode.Node = myRoot;
                    // Without this inverse reference the folder would not be reachable from the
                    // standard ObjectsFolder.
                    inverseReferences.Add(myRoot, OpcObjectTypes.ObjectsFolder);
                }

                foreach (var child in this.CodabixRootNode.Children)
                {
                    this.CreateChildNode(this.RootNode, child, true, null);
                }

                // The change handler is registered before the shared lock is released, so the tree
                // is built and hooked up within the same locked section.
                this.Runtime.GetNodeService().NodeChangeCompleted += this.CodabixHandlerEvent;
            }

            // Own-folder case: the folder is the only top-level node, because every other node
            // hangs below it.
            if (this.RootNode.Node != null)
            {
                return new IOpcNode[] { this.RootNode.Node };
            }

            // Without an own folder, each direct child becomes its own top-level node and needs
            // its own reference from ObjectsFolder.
            foreach (var child in this.RootNode.GetChildren())
            {
                inverseReferences.Add(child.Node, OpcObjectTypes.ObjectsFolder);
            }

            return this.RootNode.GetChildren().Select(n => n.Node).ToArray();
        }
        catch (Exception exception) when (exception.CanCatch())
        {
            this.TraceError(exception, StringLookup.Get(1063527885));
            throw;
        }
    }

    /// <summary>
    /// Combines the base check with group-based read rights. Nodes without a wrapper inherit the
    /// answer of their nearest wrapped ancestor, and a node with neither wrapper nor parent is
    /// visible.
    /// </summary>
    protected override bool IsNodeAccessible(OpcContext context, OpcNodeId nodeId, IOpcNodeInfo item)
    {
        try
        {
            if (!base.IsNodeAccessible(context, nodeId, item))
            {
                return false;
            }

            // SyncRoot keeps the OPC node tree and the wrapper tags consistent while they are
            // inspected.
            lock (base.SyncRoot)
            {
                var accessContext = new ReadAccessContext();
                this.UpdateUserGroups();

                var myNode = (item as OpcNode)?.Tag as NodeWrapper;
                if (myNode == null)
                {
                    if (item.Parent != null)
                    {
                        var parentNode = item.Parent;
                        // A parent that is only node info and not an OpcNode has no Tag, so it is
                        // replaced by the registered node with the same id. If that lookup throws,
                        // the original parent object is used as is.
                        if (!(parentNode is OpcNode))
                        {
                            try
                            {
                                parentNode = base.Nodes[item.Parent.Id];
                            }
                            catch
                            {
                                // ignore exceptions.
                            }
                        }

                        // Recursion walks up one level per call. For example, a property under a
                        // wrapped variable is answered by the variable's access groups; each level
                        // also passes through base.IsNodeAccessible.
                        return IsNodeAccessible(context, nodeId, parentNode);
                    }

                    return true;
                }

                var currentNode = this.RootNode.Node;
                // The own folder has no access groups of its own, so it is always visible;
                // otherwise no session could browse into it.
                if (currentNode != null && (object)item == currentNode)
                {
                    return true;
                }

                // A missing identity leaves IsAnonymous false and UserName null; only anonymous
                // and user-name tokens fill these fields.
                accessContext.IsAnonymous = ((OpcIdentity)context.Identity)?.Token is Opc.Ua.AnonymousIdentityToken;
                accessContext.UserName = (((OpcIdentity)context.Identity)?.Token as Opc.Ua.UserNameIdentityToken)?.UserName;
                // A wrapper with no access groups makes Any return false, so the node is hidden.
                return myNode.AccessGroups.Any(accessContext.CanRead);
            }
        }
        catch (Exception exception) when (exception.CanCatch())
        {
            this.TraceError(exception, StringLookup.Get(1063527903));
            throw;
        }
    }

    /// <summary>
    /// Only traces the request; the current Value attributes are fetched into the nodes beforehand
    /// in OnBeforeRead.
    /// </summary>
    protected override void Read(OpcContext context, OpcNodeAccessTokenCollection tokens)
    {
        this.TraceTokens(context, tokens, StringLookup.Get(1063527924), false);

        base.Read(context, tokens);
    }

    /// <summary>
    /// Runs in three phases: classify tokens under SyncRoot, write the accepted values under the
    /// exclusive node lock, then copy each result back to its token. Tokens rejected in the first
    /// phase already carry their result and are never written.
    /// </summary>
    protected override void Write(OpcContext context, OpcNodeAccessTokenCollection tokens)
    {
        this.TraceTokens(context, tokens, StringLookup.Get(1063527929), true);

        try
        {
            var completion = new WriteCompletion();
            // TokenIndex keeps the link to the original token, because rejected tokens leave gaps.
            // With tokens 0, 1 and 2 and token 1 denied, values holds tokens 0 and 2, and
            // results[1] later goes to tokens[2].
            var values = new List<(int TokenIndex, CodabixWriteNodeValueTuple Tuple)>();
            IReadOnlyList<CodabixNodeValueStatus?> results;

            lock (base.SyncRoot)
            {
                for (int i = 0; i < tokens.Count; i++)
                {
                    var token = tokens[i];
                    // Only data variables that carry a NodeWrapper map to a Codabix value; every
                    // other node type answers BadWriteNotSupported.
                    if (!(token.Node is OpcDataVariableNode variableNode) || !(variableNode.Tag is NodeWrapper myNode))
                    {
                        token.Result = new OpcResult(OpcStatusCode.BadWriteNotSupported);
                        continue;
                    }

                    var accessContext = new WriteAccessContext();
                    accessContext.IsAnonymous = ((OpcIdentity)context.Identity)?.Token is Opc.Ua.AnonymousIdentityToken;
                    accessContext.UserName = (((OpcIdentity)context.Identity)?.Token as Opc.Ua.UserNameIdentityToken)?.UserName;

                    if (myNode.AccessGroups.Any(accessContext.CanWrite))
                    {
                        // Index-range writes into arrays or strings are not supported; only
                        // whole-value writes reach the node service.
                        if (token.Range != OpcRange.Empty)
                        {
                            token.Result = new OpcResult(OpcStatusCode.BadWriteNotSupported);
                            continue;
                        }

                        // A non-null status means the OPC value could not be converted, and that
                        // status becomes the token's result.
                        OpcStatusCode? codabixResult = ToCodabixValue(token.Value, out CodabixNodeValue codabixValue);
                        if (codabixResult.HasValue)
                        {
                            token.Result = new OpcResult(codabixResult.Value);
                            continue;
                        }

                        values.Add((i, new CodabixWriteNodeValueTuple(myNode.GetCodabixNode(), codabixValue, null, CodabixWriteNodeValueOption.None, CodabixWriteNodeValueOption.None)));
                        continue;
                    }

                    token.Result = new OpcResult(OpcStatusCode.BadUserAccessDenied, StringLookup.Get(1063527437));
                }
            }

            completion.Gate = new object();
            completion.Signal = new SemaphoreSlim(0);

            try
            {
                // Writes need the exclusive lock at the Normal access level; the same pair is used
                // for reads and subscriptions below.
                using (var nodeLock = this.Runtime.GetNodeService().EnterLock(CodabixNodeLockMode.Exclusive))
                using (nodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel.Normal))
                {
                    try
                    {
                        results = nodeLock.WriteNodeValues(values.Select(v => v.Tuple));
                    }
                    catch (Exception exception) when (exception.CanCatch())
                    {
                        var singleResults = new CodabixNodeValueStatus?[values.Count];
                        results = singleResults;

                        for (int index = 0; index < values.Count; index++)
                        {
                            var tuple = values[index].Tuple;
                            try
                            {
                                singleResults[index] = nodeLock.WriteNodeValues(new CodabixWriteNodeValueTuple[] { tuple })[0];
                            }
                            catch (Exception singleException) when (exception.CanCatch())
                            {
                                singleResults[index] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, singleException.Message);
                            }
                        }
                    }

                    // The completion action is queued while the node lock is still held, and
                    // QueueSignal wakes the worker thread.
                    lock (this.Queue)
                    {
                        this.Queue.GetActions().Add(new Action(completion.Complete));
                        this.QueueSignal.Set();
                    }
                }

                // The wait happens after the node lock is released, so the node service is not
                // held while this thread blocks.
                completion.Signal.Wait();
            }
            finally
            {
                // Dispose runs under Gate, the same object held by the completion, so it cannot
                // overlap code that locks Gate.
                lock (completion.Gate)
                {
                    completion.Signal.Dispose();
                }
            }

            for (int index = 0; index < values.Count; index++)
            {
                int tokenIndex = values[index].TokenIndex;
                CodabixNodeValueStatus? nodeStatus = results[index];

                // A null status or one that is not bad counts as Good; any bad status becomes Bad.
                // A non-null status text is kept in the result.
                var statusCode = nodeStatus.HasValue && nodeStatus.GetValueOrDefault().IsBad() ? OpcStatusCode.Bad : OpcStatusCode.Good;
                string statusText = nodeStatus?.StatusText;

                tokens[tokenIndex].Result = statusText != null
                    ? new OpcResult(statusCode, statusText)
                    : new OpcResult(statusCode);
            }
        }
        catch (Exception exception) when (exception.CanCatch())
        {
            this.TraceError(exception, StringLookup.Get(1063527929));
            throw;
        }
    }

    /// <summary>
    /// Before the base reads Value attributes, it fetches fresh values for the wrapped variables
    /// from the node service and waits for them to arrive. Tokens for other attributes or node
    /// types are not touched.
    /// </summary>
    protected override void OnBeforeRead(OpcNodeAccessEventArgs e)
    {
        base.OnBeforeRead(e);

        try
        {
            if (e.Tokens.Count == 0)
            {
                return;
            }

            var wrappers = new List<NodeWrapper>();
            lock (base.SyncRoot)
            {
                foreach (var token in e.Tokens)
                {
                    if (!(token.Node is OpcDataVariableNode variableNode))
                    {
                        continue;
                    }

                    if (token.Attribute == OpcAttribute.Value)
                    {
                        // The cast expects every data variable in this manager to carry a
                        // NodeWrapper in its Tag.
                        wrappers.Add((NodeWrapper)variableNode.Tag);
                    }
                }
            }

            if (wrappers.Count > 0)
            {
                var completion = new ReadCompletion();
                completion.Gate = new object();
                completion.Signal = new SemaphoreSlim(0);

                try
                {
                    using (var nodeLock = this.Runtime.GetNodeService().EnterLock(CodabixNodeLockMode.Exclusive))
                    using (nodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel.Normal))
                    {
                        // The list is only copied when some node is detached; detached nodes are
                        // left out of the read and so keep their current OPC value.
                        if (wrappers.Any(n => n.GetCodabixNode().IsDetached))
                        {
                            wrappers = wrappers.Where(n => !n.GetCodabixNode().IsDetached).ToList();
                        }

                        // The read finishes asynchronously through completion.Complete, the same
                        // callback that the wait below depends on.
                        nodeLock.ReadNodeValuesWithCallback(
                            wrappers.Select(n => n.GetCodabixNode()),
                            null,
                            new CodabixReadValuesCompletedDelegate(completion.Complete));
                    }

                    // SyncRoot may be held recursively by the caller. Each level is released and
                    // counted so other threads can lock it while this one blocks; held twice means
                    // two exits now and two enters later.
                    int lockCount = 0;
                    while (Monitor.IsEntered(base.SyncRoot))
                    {
                        lockCount++;
                        Monitor.Exit(base.SyncRoot);
                    }

                    try
                    {
                        // The first wait covers the read callback. The second wait follows the
                        // action that is queued afterwards.
                        completion.Signal.Wait();

                        lock (this.Queue)
                        {
                            this.Queue.GetActions().Add(new Action(completion.Complete));
                            this.QueueSignal.Set();
                        }

                        completion.Signal.Wait();
                    }
                    finally
                    {
                        // Restores exactly the recursion depth the caller had, even when a wait
                        // throws.
                        for (int i = 0; i < lockCount; i++)
                        {
                            Monitor.Enter(base.SyncRoot);
                        }
                    }
                }
                finally
                {
                    lock (completion.Gate)
                    {
                        completion.Signal.Dispose();
                    }
                }
            }
        }
        catch (Exception exception) when (exception.CanCatch())
        {
            this.TraceError(exception, StringLookup.Get(1063527491));
            throw;
        }
    }

    /// <summary>
    /// Creates a node-service subscription for an enabled monitored item on a data variable's Value
    /// attribute. Other attributes and disabled items get no subscription.
    /// </summary>
    protected override void OnMonitoredItemCreated(OpcMonitoredItemEventArgs e)
    {
        this.TraceMonitoredItem(e, StringLookup.Get(1063527275));
        base.OnMonitoredItemCreated(e);

        try
        {
            if (e.Item != null && e.Item.IsMonitoringEnabled)
            {
                if (e.Node is OpcDataVariableNode variableNode && e.Item.Attribute == OpcAttribute.Value)
                {
                    // The checked cast throws OverflowException for intervals beyond the int
                    // range; the catch below traces it and rethrows. A negative interval, such as
                    // -1, becomes null, while 250.0 becomes 250.
                    int? samplingInterval = checked((int)e.Item.SamplingInterval);
                    if (samplingInterval.Value < 0)
                    {
                        samplingInterval = null;
                    }

                    var myNode = (NodeWrapper)variableNode.Tag;
                    using (var nodeLock = this.Runtime.GetNodeService().EnterLock(CodabixNodeLockMode.Exclusive))
                    using (nodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel.Normal))
                    {
                        // A detached Codabix node gets no subscription, so the item stays without
                        // one.
                        if (myNode.GetCodabixNode().IsDetached)
                        {
                            return;
                        }

                        var subscription = nodeLock.SubscribeNodes(new ICodabixNode[] { myNode.GetCodabixNode() }, samplingInterval, false);
                        // The pair stored on the wrapper is how OnMonitoredItemDeleted and
                        // OnMonitoredItemModified find this subscription again, matched by item
                        // reference.
                        myNode.Subscriptions.Add((e.Item, subscription));
                        this.NodeSubscriptions.Add(subscription);
                    }
                }
            }
        }
        catch (Exception exception) when (exception.CanCatch())
        {
            this.TraceError(exception, StringLookup.Get(1063527516));
            throw;
        }
    }

    /// <summary>
    /// Removes the subscription paired with the deleted item, whether or not monitoring was
    /// enabled. An item that never got a subscription is found at index -1 and ignored.
    /// </summary>
    protected override void OnMonitoredItemDeleted(OpcMonitoredItemEventArgs e)
    {
        this.TraceMonitoredItem(e, StringLookup.Get(1063527289));
        base.OnMonitoredItemDeleted(e);

        try
        {
            if (e.Item != null)
            {
                if (e.Node is OpcDataVariableNode variableNode && e.Item.Attribute == OpcAttribute.Value)
                {
                    var myNode = (NodeWrapper)variableNode.Tag;
                    using (var nodeLock = this.Runtime.GetNodeService().EnterLock(CodabixNodeLockMode.Exclusive))
                    using (nodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel.Normal))
                    {
                        int index = myNode.Subscriptions.FindIndex(s => s.Item1 == e.Item);
                        if (index >= 0)
                        {
                            var subscription = myNode.Subscriptions[index].Item2;
                            nodeLock.UnsubscribeNodes(subscription);
                            myNode.Subscriptions.RemoveAt(index);
                            this.NodeSubscriptions.Remove(subscription);
                        }
                    }
                }
            }
        }
        catch (Exception exception) when (exception.CanCatch())
        {
            this.TraceError(exception, StringLookup.Get(1063527539));
            throw;
        }
    }

    /// <summary>
    /// Replaces the item's subscription so a new sampling interval takes effect. Only an item that
    /// already has a subscription is resubscribed; when monitoring is disabled, an existing
    /// subscription stays in place.
    /// </summary>
    protected override void OnMonitoredItemModified(OpcMonitoredItemEventArgs e)
    {
        this.TraceMonitoredItem(e, StringLookup.Get(1063527574));
        base.OnMonitoredItemModified(e);

        try
        {
            if (e.Item != null && e.Item.IsMonitoringEnabled)
            {
                if (e.Node is OpcDataVariableNode variableNode && e.Item.Attribute == OpcAttribute.Value)
                {
                    int? samplingInterval = checked((int)e.Item.SamplingInterval);
                    if (samplingInterval.Value < 0)
                    {
                        samplingInterval = null;
                    }

                    var myNode = (NodeWrapper)variableNode.Tag;
                    using (var nodeLock = this.Runtime.GetNodeService().EnterLock(CodabixNodeLockMode.Exclusive))
                    using (nodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel.Normal))
                    {
                        int index = myNode.Subscriptions.FindIndex(s => s.Item1 == e.Item);
                        if (index >= 0)
                        {
                            var oldSubscription = myNode.Subscriptions[index].Item2;
                            nodeLock.UnsubscribeNodes(oldSubscription);
                            myNode.Subscriptions.RemoveAt(index);
                            this.NodeSubscriptions.Remove(oldSubscription);

                            // The old subscription has already been removed, so a detached node
                            // ends up with none.
                            if (myNode.GetCodabixNode().IsDetached)
                            {
                                return;
                            }

                            var subscription = nodeLock.SubscribeNodes(new ICodabixNode[] { myNode.GetCodabixNode() }, samplingInterval, false);
                            myNode.Subscriptions.Add((e.Item, subscription));
                            this.NodeSubscriptions.Add(subscription);
                        }
                    }
                }
            }
        }
        catch (Exception exception) when (exception.CanCatch())
        {
            this.TraceError(exception, StringLookup.Get(1063527591));
            throw;
        }
    }

    /// <summary>
    /// Wrapped nodes use their own HistoryProvider; any other node, or a wrapper whose History is
    /// null, falls back to the base provider.
    /// </summary>
    protected override IOpcNodeHistoryProvider RetrieveNodeHistoryProvider(IOpcNode node)
    {
        IOpcNodeHistoryProvider provider = null;
        lock (base.SyncRoot)
        {
            if (((OpcNode)node).Tag is NodeWrapper myNode)
            {
                provider = myNode.History;
            }
        }

        return provider ?? base.RetrieveNodeHistoryProvider(node);
    }

    private sealed partial class WorkQueue
    {
        /// <summary>
        /// A set, so a node that changes several times is recorded once.
        /// </summary>
        private readonly ISet<ICodabixNode> changedNodes;
        private readonly List<Action> actions;
        /// <summary>
        /// Unlike changedNodes, each node keeps a list of its values in order.
        /// </summary>
        private readonly IDictionary<ICodabixNode, List<CodabixNodeValue>> nodeValues;
        private bool isProcessing;

        public WorkQueue()
        {
            this.changedNodes = new HashSet<ICodabixNode>();
            this.actions = new List<Action>();
            this.nodeValues = new Dictionary<ICodabixNode, List<CodabixNodeValue>>();
        }
    }

    /// <summary>
    /// Serves history reads for one wrapped variable from the node service. Every modification call
    /// returns BadNotSupported without changing anything.
    /// </summary>
    private sealed class HistoryProvider : IOpcNodeHistoryProvider
    {
        private readonly NodeWrapper Wrapper;

        public HistoryProvider(ServerChannelRuntime runtime, NodeWrapper node)
        {
            Wrapper = node;
        }

        public OpcVariableNode Node
        {
            get
            {
                // The cast requires the wrapper's node to be a variable node, which is true where
                // this provider is returned for a data variable.
                return (OpcVariableNode)Wrapper.Node;
            }
        }

        public OpcStatusCollection CreateHistory(OpcContext context, OpcHistoryModificationInfo info, OpcValueCollection values)
        {
            Guard.DenyNull(info, StringLookup.Get(1063527720), false);
            Guard.DenyNull(values, StringLookup.Get(1063527745), false);

            // One status per submitted value, so three values yield three BadNotSupported entries.
            return OpcStatusCollection.Create(OpcStatusCode.BadNotSupported, values.Count);
        }

        public OpcStatusCollection DeleteHistory(OpcContext context, OpcHistoryModificationInfo info, OpcValueCollection values)
        {
            Guard.DenyNull(info, StringLookup.Get(1063527720), false);
            Guard.DenyNull(values, StringLookup.Get(1063527745), false);

            return OpcStatusCollection.Create(OpcStatusCode.BadNotSupported, values.Count);
        }

        public OpcStatusCollection DeleteHistory(OpcContext context, OpcHistoryModificationInfo info, IEnumerable<DateTime> timestamps)
        {
            Guard.DenyNull(info, StringLookup.Get(1063527720), false);
            Guard.DenyNull(timestamps, StringLookup.Get(1063527764), false);

            // Count enumerates the timestamps once to size the status list.
            return OpcStatusCollection.Create(OpcStatusCode.BadNotSupported, timestamps.Count());
        }

        public OpcStatusCollection DeleteHistory(OpcContext context, OpcHistoryModificationInfo info, DateTime? startTime, DateTime? endTime, OpcDeleteHistoryOptions options)
        {
            Guard.DenyNull(info, StringLookup.Get(1063527720), false);

            // Deleting by time range returns an empty collection, with no status per value.
            return new OpcStatusCollection();
        }

        /// <summary>
        /// Being an iterator, the node service query only runs when the caller starts enumerating.
        /// Each stored value is converted by ToOpcValue into a value and status, and keeps its
        /// stored timestamp.
        /// </summary>
        public IEnumerable<OpcHistoryValue> ReadHistory(OpcContext context, DateTime? startTime, DateTime? endTime, OpcReadHistoryOptions options)
        {
            var storedHistoryValues = Wrapper.GetRuntime().GetNodeService().ReadNodeHistoryValues(Wrapper.GetCodabixNode(), startTime, endTime, null);

            foreach (var storedHistoryValue in storedHistoryValues)
            {
                var (value, status) = NodeBridgeManager.ToOpcValue(storedHistoryValue);
                yield return new OpcHistoryValue(value, storedHistoryValue.Timestamp, status);
            }
        }

        public OpcStatusCollection ReplaceHistory(OpcContext context, OpcHistoryModificationInfo info, OpcValueCollection values)
        {
            Guard.DenyNull(info, StringLookup.Get(1063527720), false);
            Guard.DenyNull(values, StringLookup.Get(1063527745), false);

            return OpcStatusCollection.Create(OpcStatusCode.BadNotSupported, values.Count);
        }

        public OpcStatusCollection UpdateHistory(OpcContext context, OpcHistoryModificationInfo info, OpcValueCollection values)
        {
            Guard.DenyNull(info, StringLookup.Get(1063527720), false);
            Guard.DenyNull(values, StringLookup.Get(1063527745), false);

            return OpcStatusCollection.Create(OpcStatusCode.BadNotSupported, values.Count);
        }
    }

    public sealed partial class ReadOnlyFileInfo : OpcFileInfo
    {
        private readonly bool IsUnlimitedReadWriteAccess;

        private ReadOnlyFileInfo(FileInfo fileInfo, bool isUnlimitedReadWriteAccess) : base(fileInfo)
        {
            IsUnlimitedReadWriteAccess = isUnlimitedReadWriteAccess;
        }

        public override bool IsReadOnly
        {
            get
            {
                {
                    if (IsUnlimitedReadWriteAccess)
                    {
                        return base.IsReadOnly;
                    }
                }

                // Without unlimited access the file is always reported read-only, whatever the
                // underlying file's attributes are.
                return true;
            }
        }

        protected override Stream OpenCore(FileMode mode, FileAccess access, FileShare share)
        {
            bool canRead = (access & FileAccess.Read) == FileAccess.Read;
            bool canWrite = (access & FileAccess.Write) == FileAccess.Write;
            // Modes that create or truncate change the file, so they count as writes even for
            // FileAccess.Read. Create with Read, for example, goes through VerifyReadWriteAccess.
            switch (mode)
            {
                case FileMode.CreateNew:
                case FileMode.Create:
                case FileMode.OpenOrCreate:
                case FileMode.Truncate:
                    canWrite = true;
                    break;
            }

            CodabixFileAccessContext accessContext;
            if (canRead)
            {
                if (canWrite == false)
                {
                    accessContext = CodabixPath.VerifyReadAccess(UnderlyingFileInfo.FullName);
                }
                else
                {
                    accessContext = CodabixPath.VerifyReadWriteAccess(UnderlyingFileInfo.FullName);
                }
            }
            else if (canWrite)
            {
                accessContext = CodabixPath.VerifyWriteAccess(UnderlyingFileInfo.FullName);
            }
            else
            {
                // Reached only when the access flags include neither Read nor Write.
                throw new ArgumentOutOfRangeException(StringLookup.Get(1063527768));
            }

            // The base open runs inside the verified context, so the stream is opened under that
            // context's identity.
            return accessContext.RunImpersonated(() => base.OpenCore(mode, access, share));
        }
    }

    private sealed partial class NodeWrapper
    {
        private readonly ServerChannelRuntime runtime;
        private readonly List<NodeWrapper> children;
        private readonly ICodabixNode codabixNode;
        /// <summary>
        /// Each entry pairs a user group with its access type; IsNodeAccessible and Write test
        /// these with CanRead or CanWrite.
        /// </summary>
        private readonly List<(ICodabixUserGroup, CodabixUserGroupAccessType)> accessGroups;
        private HistoryProvider history;
        private OpcNode node;
        private NodeWrapper parent;
        /// <summary>
        /// Pairs each monitored item with its node-service subscription; entries are matched by
        /// item reference when items are deleted or modified.
        /// </summary>
        private List<(OpcMonitoredItem, ICodabixNodeSubscription)> subscriptions;
        private bool isDetached;

        /// <summary>
        /// Used for the root wrapper, which has no parent.
        /// </summary>
        public NodeWrapper(ServerChannelRuntime runtime, ICodabixNode codabixNode)
        {
            this.runtime = runtime;
            this.codabixNode = codabixNode;
            this.children = new List<NodeWrapper>();
            this.accessGroups = new List<(ICodabixUserGroup, CodabixUserGroupAccessType)>(4);
        }

        /// <summary>
        /// Child wrappers also record their parent.
        /// </summary>
        public NodeWrapper(ServerChannelRuntime runtime, ICodabixNode codabixNode, NodeWrapper parent)
            : this(runtime, codabixNode)
        {
            this.parent = parent;
        }
    }

    private sealed partial class ReadAccessContext
    {
        public bool IsAnonymous;
        public string UserName;
        public Func<ICodabixUser, bool> IsMember;
    }

    private sealed partial class WriteAccessContext
    {
        public bool IsAnonymous;
        public string UserName;
        public Func<ICodabixUser, bool> IsMember;
    }

    private sealed partial class WriteCompletion
    {
        public object Gate;
        public SemaphoreSlim Signal;
    }

    private sealed partial class ReadCompletion
    {
        public SemaphoreSlim Signal;
        public object Gate;
    }
}
