/*
 * Connects Codabix nodes to an OPC UA client by turning each request into a queued
 * PendingOperation. The reader, writer and command objects never call the server themselves. Each
 * one tags a PendingOperation with an OperationKind, attaches its payload and an optional
 * callback, and passes it to the monitor's EnqueueOperation. Any task it returns finishes only
 * when that callback runs. The monitor shares a pending-operation list, a semaphore that starts at
 * zero, a worker thread slot and a lock object among these paths. EnumerateEventFields separately
 * resolves the data types of an event filter's Value fields in one batched read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.Collections.Specialized;
using Codabix.EntityModel;
using Codabix.OpcUa.ClientDevicePlugin;
using Opc.UaFx;
using Opc.UaFx.Client;

internal sealed partial class OpcUaNodeMonitor
{
    #region PendingOperation

    private partial struct PendingOperation
    {
        /// <summary>
        /// Fixed at construction and never reassigned, so an operation cannot change kind after it
        /// is created.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly OperationKind kind;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IEnumerable? items;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private (ICodabixNode, object, bool)? item;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private (string, ICodabixNode) creation;

        /// <summary>
        /// Typed as Delegate so that completion callbacks of different shapes fit one field; the
        /// callers here pass Action, Action&lt;Exception, OpcClient&gt; and
        /// Action&lt;IReadOnlyList&lt;CodabixNodeValueStatus?&gt;&gt; to SetCallback.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Delegate? callback;

        /// <summary>
        /// One (int?, bool) pair per node; SubscriptionCreated builds such a list in the same order
        /// as its read items, so entries line up by index.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IReadOnlyList<(int?, bool)>? subscriptionStates;

        /// <summary>
        /// A struct constructor must assign every field before it returns, so all payload fields
        /// start empty and only kind carries information until callers set payload or a callback.
        /// </summary>
        public PendingOperation(OperationKind kind)
        {
            this.kind = kind;
            items = null;
            item = null;
            creation = default;
            callback = null;
            subscriptionStates = null;
        }
    }

    #endregion

    #region NodeCommand

    private sealed partial class NodeCommand : ICodabixNodeAsyncCommand, ICodabixNodeCommand
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly OpcUaNodeMonitor monitor;

        public NodeCommand(OpcUaNodeMonitor monitor)
        {
            this.monitor = monitor;
        }

        /// <summary>
        /// Returns a task that nothing in this method completes; it finishes only once the callback
        /// bound to CommandState sets completionSource after the operation is processed.
        /// </summary>
        public Task ExecuteAsync(CodabixNodeCommandContext context)
        {
            // Bundles the command, the context and the completion source so that the
            // instance-bound callback can reach all three when it is later invoked with an
            // exception and an OpcClient.
            var state = new CommandState();
            state.command = this;
            state.context = context;
            // RunContinuationsAsynchronously keeps the code that completes this source from
            // running the caller's await continuation inline on its own thread.
            state.completionSource = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            var callback = new Action<Exception, OpcClient>(state.OnClientAvailable);
            var operation = new PendingOperation(OperationKind.ExecuteCommand);
            operation.SetCallback(callback);
            monitor.EnqueueOperation(operation);

            return state.completionSource.Task;
        }

        internal sealed partial class CommandState
        {
            public TaskCompletionSource completionSource;

            public NodeCommand command;

            public CodabixNodeCommandContext context;
        }
    }

    #endregion

    #region NodeChangeState

    /// <summary>
    /// Tracks one node's change bookkeeping: tag, ignoreWriteFilter, index and isSubscribed are
    /// fixed per instance, while pendingCount and hasChanged are the only mutable parts and start
    /// at 0 and false.
    /// </summary>
    private sealed class NodeChangeState
    {
        private readonly object tag;

        private readonly bool ignoreWriteFilter;

        private readonly int index;

        private readonly bool isSubscribed;

        private int pendingCount;

        private bool hasChanged;

        public NodeChangeState(object tag, bool ignoreWriteFilter, int index, bool isSubscribed)
        {
            this.tag = tag;
            this.ignoreWriteFilter = ignoreWriteFilter;
            this.index = index;
            this.isSubscribed = isSubscribed;
        }
    }

    #endregion

    #region DelegateCache

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Each static delegate starts null and is assigned on first use through ??= with a method
        /// of the singleton Instance, so later calls reuse that delegate instead of allocating a
        /// new one each time.
        /// </summary>
        public static Func<CodabixBlob, ByteString> BlobToByteString;

        public static Func<string, OpcText> StringToOpcText;

        public static ConditionalWeakTable<ICodabixNode, ValueCacheEntry>.CreateValueCallback CreateNodeValueState;

        public static Func<(ICodabixNode, object, OpcValue), (ICodabixNode, object, OpcValue, CodabixNodeValue, Exception)> ReadResultSelector;

        public static Func<KeyValuePair<ICodabixNode, NodeChangeState>, (ICodabixNode, object, int, bool)> SelectPendingEntry;

        public static Func<OpcClientDeviceEventData, IEnumerable<OpcClientDeviceEventData>> ExpandDeviceEvents;

        public static Func<OpcClientDeviceEventData, bool> IsDeviceEventValid;

        public static Func<OpcClientDeviceEventData, (ICodabixNode, string)> SelectDeviceEventNode;

        public static Func<(ICodabixNode, object, OpcValue), (ICodabixNode, object, OpcValue, CodabixNodeValue, Exception)> ToReadResult;

        public static Func<KeyValuePair<ICodabixNode, NodeChangeState>, int> SelectPendingCount;

        public static Func<(ICodabixNode, object, bool, CodabixNodeValue), (ICodabixNode, CodabixNodeValue)> SelectNodeValue;

        public static Func<PendingOperation, bool> IsReadOperation;

        public static Func<PendingOperation, bool> IsWriteOperation;

        public static Func<PendingOperation, Action> GetOperationCallback;

        public static Func<Action, bool> IsCallbackNotNull;

        public static Func<KeyValuePair<ICodabixNode, (object, bool)>, (ICodabixNode, object, bool, CodabixNodeValue)> SelectSubscribedValue;

        public static Func<(ICodabixNode, object, bool), (ICodabixNode, CodabixNodeValue)> SelectNodeValueTuple;

        public static Func<PendingOperation, IEnumerable<(ICodabixNode, CodabixNodeValue)>> SelectOperationValues;

        public static Func<PendingOperation, bool> HasReadValues;

        public static Func<PendingOperation, bool> HasSubscriptionItems;

        public static Func<PendingOperation, (ICodabixNode, object, bool)?> SelectPendingNode;

        public static Func<PendingOperation, bool> HasPendingNode;

        public static Func<(string, OpcNodeId, OpcNamePath, OpcNodeId), bool> IsEventFieldMatch;

        public static Func<(string, OpcNodeId, OpcNamePath, OpcNodeId), (string, CodabixNodeStructure, OpcNodeId)> SelectEventField;

        public static Func<PendingOperation, bool> IsEventSubscription;

        public static Func<PendingOperation, bool> IsMonitoringReady;

        public static ConditionalWeakTable<ICodabixNode, ValueCacheEntry>.CreateValueCallback CreateSubscriptionState;

        public static ConditionalWeakTable<ICodabixNode, ValueCacheEntry>.CreateValueCallback CreateValueState;

        public static Func<Pair<OpcNodeTypeInfo, IOpcNodeInfo>, bool> HasNodeId;

        public static Func<Pair<OpcNodeTypeInfo, IOpcNodeInfo>, OpcNodeId> SelectNodeIdOfType;

        public static Func<OpcName, string> NameToString;

        public static Func<(ICodabixNode, object, bool, CodabixNodeValue), bool> HasChangedValue;

        public static Func<(OpcNodeId, int), OpcNodeId> SelectNodeIdByIndex;

        public static Func<(OpcWriteNode, int), OpcWriteNode> SelectWriteNodeByIndex;

        public static Func<OpcText, string> OpcTextToString;

        public static Func<ByteString, CodabixBlob> ByteStringToBlob;

        public static Func<OpcNodeInfo, bool> IsNodeInfoReadable;

        public static Func<OpcNodeInfo, bool> IsNodeInfoWritable;

        public static Func<NodeDescriptor, OpcNodeId> SelectNodeIdFromDescriptor;

        public static Func<(NodeDescriptor, OpcNodeId, bool), OpcNodeId> SelectNodeIdWithFlag;

        /// <summary>
        /// Single shared receiver for every cached delegate; the static constructor also binds
        /// OnTypeResolve to it.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache();
    }

    #endregion

    #region NodeValueReader

    private sealed partial class NodeValueReader : CodabixNodeReader
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly OpcUaNodeMonitor monitor;

        public NodeValueReader(OpcUaNodeMonitor monitor)
        {
            this.monitor = monitor;
        }

        public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes)
        {
            // ToList materialises the tuples before the operation is queued; a deferred Select
            // would otherwise rerun the selector each time the payload was enumerated later.
            var valueTuples = nodes
                .Select(ReaderDelegateCache.SelectReadNodeTuple ??= ReaderDelegateCache.Instance.CreateReadTuple)
                .ToList();
            // Created without RunContinuationsAsynchronously, so continuations awaiting this task
            // may run inline on whichever thread calls SetResult.
            var completion = new TaskCompletionSource();

            var operation = new PendingOperation(OperationKind.ReadValues);
            operation.ReadItems = valueTuples;
            // SetResult takes no value, so the returned task only signals that the read finished;
            // the values themselves are not returned through it.
            operation.SetCallback(new Action(completion.SetResult));
            monitor.EnqueueOperation(operation);

            return completion.Task;
        }

        /// <summary>
        /// Walks added twice with two different selectors, producing two lists of equal length
        /// whose entries at the same index describe the same node.
        /// </summary>
        public override void SubscriptionCreated(IEnumerable<(ICodabixNode, int?, bool)> added)
        {
            var addInfo = added
                .Select(ReaderDelegateCache.SelectSubscriptionTuple ??= ReaderDelegateCache.Instance.CreateSubscriptionTuple)
                .ToList();
            var infoSubscriptionCreated = added
                .Select(ReaderDelegateCache.SelectSubscriptionStatus ??= ReaderDelegateCache.Instance.CreateSubscriptionStatus)
                .ToList();

            monitor.EnqueueOperation(new PendingOperation(OperationKind.SubscriptionCreated)
            {
                ReadItems = addInfo,
                SubscriptionStates = infoSubscriptionCreated
            });
        }

        /// <summary>
        /// No callback is set, so a caller has no way to learn when the removal has been processed.
        /// </summary>
        public override void SubscriptionRemoved(IEnumerable<ICodabixNode> nodes)
        {
            var removedInfo = nodes
                .Select(ReaderDelegateCache.SelectRemovedNodeTuple ??= ReaderDelegateCache.Instance.CreateRemovedTuple)
                .ToList();

            var operation = new PendingOperation(OperationKind.SubscriptionRemoved);
            operation.ReadItems = removedInfo;
            monitor.EnqueueOperation(operation);
        }

        [Serializable]
        internal sealed partial class ReaderDelegateCache
        {
            public static Func<ICodabixNode, (ICodabixNode, object, bool)> SelectReadNodeTuple;

            public static Func<(ICodabixNode, int?, bool), (ICodabixNode, object, bool)> SelectSubscriptionTuple;

            public static Func<(ICodabixNode, int?, bool), (int?, bool)> SelectSubscriptionStatus;

            public static Func<ICodabixNode, (ICodabixNode, object, bool)> SelectRemovedNodeTuple;

            public static readonly ReaderDelegateCache Instance = new ReaderDelegateCache();
        }
    }

    #endregion

    #region NodeValueWriter

    private sealed partial class NodeValueWriter : CodabixNodeWriter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly OpcUaNodeMonitor monitor;

        public NodeValueWriter(OpcUaNodeMonitor monitor)
        {
            this.monitor = monitor;
        }

        /// <summary>
        /// Returns one flag per input node in input order, so result[i] tells whether nodes[i] is
        /// handled here.
        /// </summary>
        public override IReadOnlyList<bool> SelectNodesToHandle(IReadOnlyList<ICodabixNode> nodes)
        {
            return nodes
                .SelectList(WriterDelegateCache.IsNodeHandled ??= WriterDelegateCache.Instance.CheckNodeHandled)
                .ToList();
        }

        /// <summary>
        /// The returned task finishes when the callback passes a status list to
        /// resultHolder.Complete.
        /// </summary>
        public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> items)
        {
            var resultHolder = new WriteResultHolder();
            var valueTuples = items
                .Select(WriterDelegateCache.SelectWriteTuple ??= WriterDelegateCache.Instance.CreateWriteTuple)
                .ToList();

            // Assigned before the operation is queued, so completion is already set whenever the
            // callback bound to resultHolder runs.
            resultHolder.completion = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();
            var operation = new PendingOperation(OperationKind.WriteValues);
            operation.WriteItems = valueTuples;
            operation.SetCallback(new Action<IReadOnlyList<CodabixNodeValueStatus?>>(resultHolder.Complete));
            monitor.EnqueueOperation(operation);

            return resultHolder.completion.Task;
        }

        [Serializable]
        internal sealed partial class WriterDelegateCache
        {
            public static Func<ICodabixNode, bool> IsNodeHandled;

            public static Func<CodabixWriteNodeValueTuple, (ICodabixNode, object, CodabixNodeValue, object)> SelectWriteTuple;

            public static readonly WriterDelegateCache Instance = new WriterDelegateCache();
        }

        internal sealed partial class WriteResultHolder
        {
            public TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>> completion;
        }
    }

    #endregion

    #region SelectClauseItem

    private sealed partial class SelectClauseItem
    {
        public OpcSimpleAttributeOperand selectClause;
    }

    #endregion

    #region NodeDescriptor

    /// <summary>
    /// Tree-shaped description of a server node, since children holds further descriptors of the
    /// same type.
    /// </summary>
    private sealed class NodeDescriptor
    {
        private OpcNodeId nodeId;

        private OpcNodeCategory nodeInfoType;

        private List<NodeDescriptor> children;

        private OpcName myName;

        private OpcText displayName;

        private OpcValue dataType;

        private OpcValue eventId;

        private OpcValue dataValue;

        private OpcNodeId referenceTypeId;

        private OpcNodeId relatedNodeUA;

        private List<NodeAttribute> divergentProperties;

        private List<NodeAttribute> attributes;

        public struct NodeAttribute
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string name;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private OpcNodeId nodeId;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private int index;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private OpcText displayName;
        }
    }

    #endregion

    #region ValueCacheEntry

    private sealed partial class ValueCacheEntry
    {
        /// <summary>
        /// Separates a cache entry that never received a value from one whose currentValue holds a
        /// real value.
        /// </summary>
        private bool hasValue;

        private CodabixNodeValue currentValue;

        private CodabixNodeValue previousValue;
    }

    #endregion

    #region NodeDefinition

    /// <summary>
    /// Recursive node description; structureContent nests further definitions for structured
    /// content.
    /// </summary>
    private sealed class NodeDefinition
    {
        private string identifier;

        private string name;

        private string displayName;

        private CodabixNodeType type;

        private CodabixType beltanixType;

        private string dataTypeName;

        private List<NodeDefinition> structureContent;
    }

    #endregion

    /// <summary>
    /// Filled once by the static constructor with every BuiltInType enum value.
    /// </summary>
    private static readonly Opc.Ua.BuiltInType[] allBuiltInTypes;

    private readonly StatusTracker source;
    private readonly OpcClientChannel channel;
    private readonly ICodabixEntityService beltanixService;
    /// <summary>
    /// Null when the channel's Settings object is not an OpcClientChannelSettings.
    /// </summary>
    private readonly OpcClientChannelSettings? _devSettingsCache;
    /// <summary>
    /// Null when the constructor gets no reconnect interval.
    /// </summary>
    private readonly long? reconnectInterval;
    private readonly NodeValueReader _BeltanixNodeReader;
    private readonly NodeValueWriter _BeltanixNodeWriter;
    private readonly NodeCommand nodeCommand;
    private string? modelLastApplied;
    private int reconnectCount;
    private int reconnectMuteCount;
    private ICodabixNode? instanceNode;
    private Thread? workerThread;
    private bool isRunning;
    /// <summary>
    /// Shared between the enqueueing callers; syncRoot is the lock object declared alongside it.
    /// </summary>
    private readonly List<PendingOperation> pendingOperations;
    /// <summary>
    /// Starts with a count of zero, so a wait on it blocks until the count is raised by a Release.
    /// </summary>
    private readonly SemaphoreSlim actionsPresent;

    /// <summary>
    /// Weak keys let cache entries be reclaimed together with their nodes; a node kept only by this
    /// table is not held alive.
    /// </summary>
    private readonly ConditionalWeakTable<ICodabixNode, ValueCacheEntry> valueCache =
        new ConditionalWeakTable<ICodabixNode, ValueCacheEntry>();

    private readonly object syncRoot = new object();

    /// <summary>
    /// Runs once per process before the type is first used, so the TypeResolve handler is attached
    /// to the static OpcEvent event exactly once and nothing here ever detaches it.
    /// </summary>
    static OpcUaNodeMonitor()
    {
        allBuiltInTypes = Enum.GetValues<Opc.Ua.BuiltInType>();

        OpcEvent.TypeResolve += new OpcTypeResolveEventHandler(DelegateCache.Instance.OnTypeResolve);
    }

    /// <summary>
    /// Throws ArgumentException when the channel binding has no service, before any other field is
    /// assigned.
    /// </summary>
    public OpcUaNodeMonitor(StatusTracker _source, OpcClientChannel _channel, long? _reconnectInterval = null)
    {
        beltanixService = _channel.Binding.Service ?? throw new ArgumentException();
        source = _source;
        channel = _channel;
        _devSettingsCache = _channel.Settings as OpcClientChannelSettings;
        reconnectInterval = _reconnectInterval;
        _BeltanixNodeReader = new NodeValueReader(this);
        _BeltanixNodeWriter = new NodeValueWriter(this);
        nodeCommand = new NodeCommand(this);
        pendingOperations = new List<PendingOperation>();
        actionsPresent = new SemaphoreSlim(0);
    }

    /// <summary>
    /// An iterator: neither GetNodeType nor ReadNodes runs until the result is enumerated, and each
    /// enumeration repeats both server calls.
    /// </summary>
    private static IEnumerable<(string titleName, OpcNodeId eventId, OpcNamePath eventSelectOperandPath, OpcNodeId eventType)> EnumerateEventFields(
            OpcClient client, OpcNodeId nodeId, OpcEventFilter eventFilter)
    {
        // The do-while loop expects GetNodeType to return an object, because it reads BaseType
        // before any null check.
        var opcNodeTypeInfo = client.GetNodeType(nodeId);
        var list = new List<OpcNodeTypeInfo>();
        do
        {
            // Inserting at index 0 while walking BaseType upward leaves the chain ordered
            // root-first; for a type C derived from B derived from A, list ends as [A, B, C].
            list.Insert(0, opcNodeTypeInfo);
            opcNodeTypeInfo = opcNodeTypeInfo.BaseType;
        }
        while (opcNodeTypeInfo is not null);

        var fieldTitlePaths = new List<(string titleName, OpcNodeId eventId, OpcNamePath eventSelectOperandPath)>();
        var readNodes = new List<OpcReadNode>();
        foreach (var selectClause in eventFilter.SelectClause)
        {
            var clauseItem = new SelectClauseItem();
            clauseItem.selectClause = selectClause;
            // Clauses on any other attribute add nothing to either list, which keeps readNodes and
            // fieldTitlePaths the same length and aligned.
            if (clauseItem.selectClause.Attribute == OpcAttribute.Value)
            {
                // Takes the first type in root-to-leaf order whose pairing passes HasNodeInfo and
                // uses its node id, or the default id when no type matches.
                var dataTypeNodeId = list
                    .Select(new Func<OpcNodeTypeInfo, Pair<OpcNodeTypeInfo, IOpcNodeInfo>>(clauseItem.CreateNodeInfoPair))
                    .Where(DelegateCache.HasNodeId ??= DelegateCache.Instance.HasNodeInfo)
                    .Select(DelegateCache.SelectNodeIdOfType ??= DelegateCache.Instance.GetNodeId)
                    .FirstOrDefault();

                // Exactly one read per kept clause, so values[i] below holds the DataType
                // belonging to fieldTitlePaths[i].
                readNodes.Add(new OpcReadNode(dataTypeNodeId, OpcAttribute.DataType));
                // Joins the select path's names with underscores; the path EnabledState/Id gives
                // the title "EnabledState_Id", and a single name Severity stays "Severity".
                var text = string.Join('_', clauseItem.selectClause.NodePath
                    .Select(DelegateCache.NameToString ??= DelegateCache.Instance.GetNameText));
                var eventId = clauseItem.selectClause.NodeId;
                var nodePath = clauseItem.selectClause.NodePath;
                fieldTitlePaths.Add((text, eventId, nodePath));
            }
        }

        // Reads every DataType in one batch, and ToArray allows indexed access in the loop that
        // follows.
        var values = client.ReadNodes(readNodes)
            .ToArray();
        for (
             var i = 0;
             i < fieldTitlePaths.Count;
             i++
        )
        {
            var fieldTitlePath = fieldTitlePaths[i];
            // Converts the DataType read for this field into the node id returned as eventType,
            // with null passed to As as the fallback argument.
            var eventType = values[i].As<OpcNodeId>(null);
            yield return (fieldTitlePath.titleName, fieldTitlePath.eventId, fieldTitlePath.eventSelectOperandPath, eventType);
        }
    }
}
