using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.OpcUa.ClientDevicePlugin;
using Codabix.Configuration;
using Codabix.Threading;
using Lorvirix;
using Opc.UaFx;
using Opc.UaFx.Client;

// The worker of an OPC UA client channel: one thread holds the client's session with the server, runs the queued reads,
// writes, subscriptions and browse/event requests, and writes the values it gets (read, polled or monitored) into the nodes.
internal sealed partial class OpcUaNodeMonitor
{
    private OpcClient? client;
    private Exception? connectionError;
    private DateTime nextConnect;
    private readonly Dictionary<ICodabixNode, SubscribedNode> subscribedNodes = new Dictionary<ICodabixNode, SubscribedNode>();
    private readonly ConcurrentQueue<(ICodabixNode Node, OpcValue Value)> monitoredChanges = new ConcurrentQueue<(ICodabixNode, OpcValue)>();

    private sealed class SubscribedNode
    {
        public object NodeId = null!;
        public int Interval;
        public DateTime Due;
        public OpcSubscription? Subscription;
    }

    private partial struct PendingOperation
    {
        public OperationKind Kind => this.kind;

        // node, its OPC UA node id (or the error of its path) and whether its value is read at once
        public IReadOnlyList<(ICodabixNode Node, object NodeId, bool ReadNow)>? ReadItems
        {
            get => this.items as IReadOnlyList<(ICodabixNode, object, bool)>;
            set => this.items = value;
        }

        public IReadOnlyList<(ICodabixNode Node, object NodeId, CodabixNodeValue Value, object Source)>? WriteItems
        {
            get => this.items as IReadOnlyList<(ICodabixNode, object, CodabixNodeValue, object)>;
            set => this.items = value;
        }

        public IReadOnlyList<(int?, bool)>? SubscriptionStates
        {
            get => this.subscriptionStates;
            set => this.subscriptionStates = value;
        }

        public Delegate? Callback => this.callback;

        public void SetCallback(Delegate callback) => this.callback = callback;
    }

    private sealed partial class NodeCommand
    {
        internal sealed partial class CommandState
        {
            // Calls the OPC UA method of the command node (its path) on the object of its parent, with the input arguments in order.
            public void OnClientAvailable(Exception error, OpcClient client)
            {
                try
                {
                    if (error != null)
                        throw error;

                    var node = this.context.Node;
                    var methodId = (ToNodeId(node) as OpcNodeId) ?? throw (Exception)ToNodeId(node);
                    var objectId = (ToNodeId(node.Parent!) as OpcNodeId) ?? OpcObjectTypes.ObjectsFolder;
                    var outputs = client.CallMethod(objectId, methodId, this.context.InputArguments.Select(a => ToOpcValue(a.Value)).ToArray());
                    for (int i = 0; i < outputs.Length && i < this.context.OutputArguments.Count; i++)
                        this.context.OutputArguments[i].Value = ToCodabixValue(outputs[i]);

                    this.completionSource.SetResult();
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    this.completionSource.SetException(ex);
                }
            }
        }
    }

    private sealed partial class DelegateCache
    {
        // Events are read by their select clauses: each event type resolves to the generic event.
        public void OnTypeResolve(object? sender, OpcTypeResolveEventArgs e) => e.Type ??= typeof(OpcEvent);

        public bool HasNodeInfo(Pair<OpcNodeTypeInfo, IOpcNodeInfo> pair) => pair.Second != null;

        public OpcNodeId GetNodeId(Pair<OpcNodeTypeInfo, IOpcNodeInfo> pair) => pair.Second.Id;

        public string GetNameText(OpcName name) => name.Value;
    }

    private sealed partial class SelectClauseItem
    {
        // The field of the select clause in a type of the event type's hierarchy (null where that type has none).
        public Pair<OpcNodeTypeInfo, IOpcNodeInfo> CreateNodeInfoPair(OpcNodeTypeInfo type) => new Pair<OpcNodeTypeInfo, IOpcNodeInfo>(type, type.Child(this.selectClause.NodePath)!);
    }

    private sealed partial class NodeValueReader
    {
        internal sealed partial class ReaderDelegateCache
        {
            public (ICodabixNode, object, bool) CreateReadTuple(ICodabixNode node) => (node, ToNodeId(node), true);

            public (ICodabixNode, object, bool) CreateSubscriptionTuple((ICodabixNode, int?, bool) item) => (item.Item1, ToNodeId(item.Item1), item.Item3);

            public (int?, bool) CreateSubscriptionStatus((ICodabixNode, int?, bool) item) => (item.Item2, item.Item3);

            public (ICodabixNode, object, bool) CreateRemovedTuple(ICodabixNode node) => (node, ToNodeId(node), false);
        }
    }

    private sealed partial class NodeValueWriter
    {
        internal sealed partial class WriterDelegateCache
        {
            public bool CheckNodeHandled(ICodabixNode node) => node.Path != null;

            public (ICodabixNode, object, CodabixNodeValue, object) CreateWriteTuple(CodabixWriteNodeValueTuple item) => (item.Node, ToNodeId(item.Node), item.Value, item.Source!);
        }

        internal sealed partial class WriteResultHolder
        {
            public void Complete(IReadOnlyList<CodabixNodeValueStatus?> result) => this.completion.SetResult(result);
        }
    }

    // The OPC UA node id a node's path names ("ns=2;s=Plant/Setpoint"), or the error why it names none.
    private static object ToNodeId(ICodabixNode node)
    {
        try
        {
            return OpcNodeId.Parse(node.Path?.ToString() ?? throw new FormatException($"The node '{node.Name}' has no OPC UA node id as its path."));
        }
        catch (FormatException ex)
        {
            return ex;
        }
    }

    public void Start()
    {
        using (this.beltanixService.LockWrite())
        {
            this.instanceNode = this.channel.Variables.Binding.Node;
            this.ConnectNodes(this.channel.Variables, true);
            this.channel.Variables.CollectionChangedRecursive += this.OnVariablesChanged;
            this.isRunning = true;
            this.workerThread = CodabixTaskFactory.CreateThread(this.Run);
            this.workerThread.Start();
        }
    }

    public void PrepareStop()
    {
        using (this.beltanixService.LockWrite())
        {
            this.channel.Variables.CollectionChangedRecursive -= this.OnVariablesChanged;
            this.ConnectNodes(this.channel.Variables, false);
        }

        lock (this.syncRoot)
            this.isRunning = false;

        this.actionsPresent.Release();
    }

    public void Stop()
    {
        this.workerThread?.Join();
        this.actionsPresent.Dispose();
    }

    public Task BrowseAsync(ICodabixNode? node, bool browseChildren)
    {
        var target = node ?? this.instanceNode ?? throw new InvalidOperationException(CodabixEntityResources.Instance.NodeNoWorker);
        var startId = node == null ? OpcObjectTypes.ObjectsFolder : ToNodeId(node) as OpcNodeId ?? throw (Exception)ToNodeId(node);
        return this.RunWithClientAsync(client => this.Browse(client, startId, target, browseChildren));
    }

    // Creates a value node below the event's data for each field of the event type (the fields of its hierarchy).
    public Task RequestOpcDeviceNodeEventAsync(string typeId, ICodabixNode? location)
    {
        if (location == null)
            throw new InvalidOperationException(CodabixEntityResources.Instance.NodeNoWorker);

        return this.RunWithClientAsync(client =>
        {
            var typeNodeId = OpcNodeId.Parse(string.IsNullOrEmpty(typeId) ? "i=2041" : typeId);
            var filter = new OpcEventFilter();
            for (var type = client.GetNodeType(typeNodeId); type != null; type = type.BaseType)
            {
                foreach (var field in client.BrowseNode(type.Id).Where(f => f.Category == OpcNodeCategory.Variable))
                    filter.SelectClause.Add(new OpcSimpleAttributeOperand { NodeId = type.Id, NodePath = new OpcNamePath { field.Name } });
            }

            var fields = EnumerateEventFields(client, typeNodeId, filter).ToList();
            using var nodeLock = this.beltanixService.LockWrite();
            foreach (var (titleName, _, path, dataType) in fields)
            {
                if (location.FindNode(titleName, CodabixFindNodeOptions.NotRecursive) != null)
                    continue;

                nodeLock.CreateNode(new CodabixNodeStructure
                {
                    ParentIdentifier = location.Identifier,
                    Name = titleName,
                    Type = CodabixNodeType.Value,
                    ValueType = CodabixType.GetType(CodabixTypeCode.String),
                    Path = string.Join("/", path.Select(n => n.Value)),
                    PathType = CodabixType.GetType(CodabixTypeCode.String),
                    Description = dataType?.ToString(),
                });
            }
        });
    }

    // Has the server send the conditions of the event subscription's node again (ConditionType's ConditionRefresh method).
    public Task ConditionRefreshAsync(ICodabixNode? location)
    {
        return this.RunWithClientAsync(client => client.CallMethod(OpcNodeId.Parse("i=2782"), OpcNodeId.Parse("i=3875"), location?.Identifier.Local));
    }

    private Task RunWithClientAsync(Action<OpcClient> action)
    {
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var operation = new PendingOperation(OperationKind.ExecuteCommand);
        operation.SetCallback(new Action<Exception, OpcClient>((error, client) =>
        {
            try
            {
                if (error != null)
                    throw error;

                action(client);
                completion.SetResult();
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                completion.SetException(ex);
            }
        }));
        this.EnqueueOperation(operation);
        return completion.Task;
    }

    private void EnqueueOperation(PendingOperation operation)
    {
        lock (this.syncRoot)
        {
            if (this.isRunning)
            {
                this.pendingOperations.Add(operation);
                this.actionsPresent.Release();
                return;
            }
        }

        this.Complete(operation, new InvalidOperationException(CodabixEntityResources.Instance.NodeNoWorker));
    }

    // Registers (or takes back) the worker's reader and writer on the value nodes of the variables and its command on their command nodes.
    private void ConnectNodes(IEnumerable<EntityTypeModuleVariable> variables, bool connect)
    {
        foreach (var variable in variables)
        {
            if (variable.Binding.Node is { } node)
            {
                if (node.Type == CodabixNodeType.Command)
                {
                    if (connect)
                        node.RegisterCommand(this.nodeCommand);
                    else
                        node.UnregisterCommand(this.nodeCommand);
                }
                else if (!node.Type.IsFolderNode())
                {
                    if (connect)
                    {
                        node.RegisterReader(this._BeltanixNodeReader, 100);
                        node.RegisterWriter(this._BeltanixNodeWriter, 100);
                    }
                    else
                    {
                        node.UnregisterReader(this._BeltanixNodeReader, 100);
                        node.UnregisterWriter(this._BeltanixNodeWriter, 100);
                    }
                }
            }

            this.ConnectNodes(variable, connect);
        }
    }

    private void OnVariablesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        using (this.beltanixService.LockWrite())
        {
            if (e.NewItems != null)
                this.ConnectNodes(e.NewItems.OfType<EntityTypeModuleVariable>(), true);
            if (e.OldItems != null)
                this.ConnectNodes(e.OldItems.OfType<EntityTypeModuleVariable>(), false);
        }
    }

    private void Run()
    {
        while (true)
        {
            if (this.client == null && DateTime.UtcNow >= this.nextConnect)
                this.Connect();

            var now = DateTime.UtcNow;
            var due = this.subscribedNodes.Values.Where(s => s.Subscription == null).Select(s => s.Due).DefaultIfEmpty(now.AddSeconds(1)).Min();
            var wait = (int)Math.Clamp((due - now).TotalMilliseconds, 0, 1000);
            this.actionsPresent.Wait(wait);

            List<PendingOperation> operations;
            bool stopping;
            lock (this.syncRoot)
            {
                operations = this.pendingOperations.ToList();
                this.pendingOperations.Clear();
                stopping = !this.isRunning;
            }

            if (stopping)
            {
                foreach (var operation in operations)
                    this.Complete(operation, new InvalidOperationException(CodabixEntityResources.Instance.NodeNoWorker));

                break;
            }

            foreach (var operation in operations)
            {
                try
                {
                    this.Process(operation);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    this.Complete(operation, ex);
                }
            }

            this.UpdateSubscribedValues();
        }

        this.Disconnect(null);
        this.source.SetStatus("Stopped.", 0);
    }

    private void Connect()
    {
        if (this.reconnectInterval != null)
        {
            var message = $"Free-use license exceeded, channel is limited by one. (count = {this.reconnectInterval.Value})";
            this.connectionError = new Exception(message);
            this.source.SetStatus(message, -1);
            this.nextConnect = DateTime.MaxValue;
            return;
        }

        var application = this._devSettingsCache!.Application;
        try
        {
            CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();

            var newClient = new OpcClient(application.ServerAddress);
            newClient.SessionTimeout = this._devSettingsCache.Session.SessionTimeout;
            if (application.LoginType == OpcClientDeviceChannelLoginType.UserPassword)
                newClient.UserIdentity = new OpcClientIdentity(application.LoginName, application.LoginPassword);
            else if (application.LoginType == OpcClientDeviceChannelLoginType.Certificate)
                newClient.UserIdentity = new OpcClientIdentity(application.LoginCertificate);

            this.client = newClient;
            newClient.Connect();
            this.connectionError = null;
            this.reconnectCount = 0;
            this.source.SetStatus($"Connected to {application.ServerAddress}.", 1);

            foreach (var (node, subscribed) in this.subscribedNodes)
                this.Monitor(node, subscribed, true);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            this.Disconnect(ex);
        }
    }

    // Closes the session (after an error: the channel shows it and connects again in 5 s).
    private void Disconnect(Exception? error)
    {
        try
        {
            this.client?.Dispose();
        }
        catch (Exception ex) when (ex.CanCatch())
        {
        }

        this.client = null;
        foreach (var subscribed in this.subscribedNodes.Values)
            subscribed.Subscription = null;

        if (error != null)
        {
            this.connectionError = error;
            this.reconnectCount++;
            this.nextConnect = DateTime.UtcNow.AddSeconds(5);
            this.source.SetStatus(error.Message, -1);
        }
    }

    private void Process(PendingOperation operation)
    {
        switch (operation.Kind)
        {
            case OperationKind.ReadValues:
                this.WriteToCodabix(this.ReadFromServer(operation.ReadItems!.Select(i => (i.Node, i.NodeId)).ToList()), false);
                ((Action)operation.Callback!)();
                break;

            case OperationKind.WriteValues:
                ((Action<IReadOnlyList<CodabixNodeValueStatus?>>)operation.Callback!)(this.WriteToServer(operation.WriteItems!));
                break;

            case OperationKind.SubscriptionCreated:
                var states = operation.SubscriptionStates!;
                for (int i = 0; i < operation.ReadItems!.Count; i++)
                {
                    var (node, nodeId, _) = operation.ReadItems[i];
                    if (this.subscribedNodes.Remove(node, out var previous))
                        previous.Subscription?.Unsubscribe();

                    var subscribed = new SubscribedNode { NodeId = nodeId, Interval = states[i].Item1 ?? this._devSettingsCache!.SubscriptionPublishingInterval };
                    this.subscribedNodes[node] = subscribed;
                    this.Monitor(node, subscribed, this.client != null);
                }

                this.WriteToCodabix(this.ReadFromServer(operation.ReadItems.Select(i => (i.Node, i.NodeId)).ToList()), true);
                break;

            case OperationKind.SubscriptionRemoved:
                foreach (var (node, _, _) in operation.ReadItems!)
                {
                    if (this.subscribedNodes.Remove(node, out var subscribed))
                        subscribed.Subscription?.Unsubscribe();
                }

                break;

            case OperationKind.ExecuteCommand:
                ((Action<Exception, OpcClient>)operation.Callback!)(this.client == null ? this.NotConnected() : null!, this.client!);
                break;
        }
    }

    // Ends an operation that does not run with the error.
    private void Complete(PendingOperation operation, Exception error)
    {
        switch (operation.Callback)
        {
            case Action done:
                done();
                break;
            case Action<IReadOnlyList<CodabixNodeValueStatus?>> written:
                written(operation.WriteItems!.Select(_ => (CodabixNodeValueStatus?)new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, error.Message)).ToList());
                break;
            case Action<Exception, OpcClient> command:
                command(error, null!);
                break;
        }
    }

    private Exception NotConnected() => new InvalidOperationException("Not connected" + (this.connectionError != null ? ": " + this.connectionError.Message : "."));

    // Monitors the node on the server (subscription type "OpcSubscription"), else polls it at its interval.
    private void Monitor(ICodabixNode node, SubscribedNode subscribed, bool connected)
    {
        subscribed.Due = DateTime.UtcNow.AddMilliseconds(subscribed.Interval);
        if (!connected || subscribed.NodeId is not OpcNodeId nodeId || this._devSettingsCache!.Application.SubscriptionType != OpcClientDeviceChannelSubscriptionType.OpcSubscription)
            return;

        var subscription = this.client!.SubscribeNodes();
        if (subscription.AddMonitoredItem(nodeId, subscribed.Interval, (_, value) => { this.monitoredChanges.Enqueue((node, value)); this.actionsPresent.Release(); }).IsGood())
            subscribed.Subscription = subscription;
    }

    // Writes the monitored items' changes and the values of the polled nodes that are due.
    private void UpdateSubscribedValues()
    {
        var values = new List<CodabixWriteNodeValueTuple>();
        while (this.monitoredChanges.TryDequeue(out var change))
        {
            if (this.subscribedNodes.ContainsKey(change.Node))
                values.Add(new CodabixWriteNodeValueTuple(change.Node, ToNodeValue(change.Value)));
        }

        var now = DateTime.UtcNow;
        var due = this.subscribedNodes.Where(p => p.Value.Subscription == null && p.Value.Due <= now).ToList();
        foreach (var (_, subscribed) in due)
            subscribed.Due = now.AddMilliseconds(Math.Max(subscribed.Interval, 10));

        values.AddRange(this.ReadFromServer(due.Select(p => (p.Key, p.Value.NodeId)).ToList()));
        this.WriteToCodabix(values, true);
    }

    private List<CodabixWriteNodeValueTuple> ReadFromServer(IReadOnlyList<(ICodabixNode Node, object NodeId)> items)
    {
        var result = new List<CodabixWriteNodeValueTuple>();
        if (items.Count == 0)
            return result;

        var valid = items.Where(i => i.NodeId is OpcNodeId).ToList();
        foreach (var (node, error) in items.Where(i => i.NodeId is Exception))
            result.Add(new CodabixWriteNodeValueTuple(node, BadValue(((Exception)error).Message)));

        try
        {
            var client = this.client ?? throw this.NotConnected();
            var values = client.ReadNodes(valid.Select(i => new OpcReadNode((OpcNodeId)i.NodeId))).ToList();
            for (int i = 0; i < valid.Count; i++)
                result.Add(new CodabixWriteNodeValueTuple(valid[i].Node, ToNodeValue(values[i])));
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            if (ex is OpcException)
                this.Disconnect(ex);

            result.AddRange(valid.Select(i => new CodabixWriteNodeValueTuple(i.Node, BadValue(ex.Message))));
        }

        return result;
    }

    private IReadOnlyList<CodabixNodeValueStatus?> WriteToServer(IReadOnlyList<(ICodabixNode Node, object NodeId, CodabixNodeValue Value, object Source)> items)
    {
        var result = new CodabixNodeValueStatus?[items.Count];
        var indexes = Enumerable.Range(0, items.Count).Where(i => items[i].NodeId is OpcNodeId).ToList();
        foreach (var i in Enumerable.Range(0, items.Count).Except(indexes))
            result[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ((Exception)items[i].NodeId).Message);

        try
        {
            var client = this.client ?? throw this.NotConnected();
            var codes = client.WriteNodes(indexes.Select(i => new OpcWriteNode((OpcNodeId)items[i].NodeId, ToOpcValue(items[i].Value.Value))));
            for (int k = 0; k < indexes.Count; k++)
            {
                result[indexes[k]] = codes[k].IsBad()
                    ? new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, codes[k].ToString())
                    : new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null);
            }
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            if (ex is OpcException)
                this.Disconnect(ex);

            foreach (var i in indexes)
                result[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
        }

        // the values the server took are the nodes' values now
        var now = DateTime.UtcNow;
        this.WriteToCodabix(
            indexes.Where(i => result[i]?.IsBad() == false)
                .Select(i => new CodabixWriteNodeValueTuple(items[i].Node, new CodabixNodeValue(items[i].Value.Value, now), items[i].Source))
                .ToList(),
            true);
        return result;
    }

    // Writes the values into the nodes (with onlyChanges those that differ from the last value written); a value the node
    // does not take is written as bad.
    private void WriteToCodabix(List<CodabixWriteNodeValueTuple> values, bool onlyChanges)
    {
        if (onlyChanges)
        {
            values = values.Where(v =>
            {
                var cached = this.valueCache.GetValue(v.Node, _ => new ValueCacheEntry());
                return !cached.Set(v.Value);
            }).ToList();
        }
        else
        {
            foreach (var value in values)
                this.valueCache.GetValue(value.Node, _ => new ValueCacheEntry()).Set(value.Value);
        }

        if (values.Count == 0)
            return;

        using var nodeLock = this.beltanixService.LockWrite();
        try
        {
            nodeLock.WriteNodeValuesScheduled(values, CodabixWriteNodeValueMode.Combine);
        }
        catch (CodabixWriteNodeValueException ex)
        {
            var retry = values.ToList();
            foreach (var entry in ex.Entries)
                retry[entry.Index] = new CodabixWriteNodeValueTuple(values[entry.Index].Node, BadValue(entry.Exception.Message), values[entry.Index].Source);

            try
            {
                nodeLock.WriteNodeValuesScheduled(retry, CodabixWriteNodeValueMode.Combine);
            }
            catch (Exception retryError) when (retryError.CanCatch())
            {
                CodabixRuntimeLog.LogWarning($"OPC UA client '{this.channel.Name}': cannot write the values: {retryError.Message}");
            }
        }
    }

    private sealed partial class ValueCacheEntry
    {
        // Takes the value; true if it equals the one taken before.
        public bool Set(CodabixNodeValue value)
        {
            lock (this)
            {
                var same = this.hasValue && CodabixNodeValue.AreNodeValuesEqual(value, this.currentValue);
                this.previousValue = this.currentValue;
                this.currentValue = value;
                this.hasValue = true;
                return same;
            }
        }
    }

    private static CodabixNodeValue BadValue(string message) => new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, message));

    private static CodabixNodeValue ToNodeValue(OpcValue value)
    {
        if (value.Status.IsBad())
            return BadValue(value.Status.ToString());

        return new CodabixNodeValue(ToCodabixValue(value.Value), value.SourceTimestamp ?? DateTime.UtcNow);
    }

    private static object? ToCodabixValue(object? value) => value switch
    {
        ByteString bytes => (DelegateCache.ByteStringToBlob ??= b => new CodabixBlob(b.Value))(bytes),
        OpcText text => (DelegateCache.OpcTextToString ??= t => t.Value!)(text),
        _ => value,
    };

    private static object? ToOpcValue(object? value) => value switch
    {
        CodabixBlob blob => (DelegateCache.BlobToByteString ??= b => new ByteString(b.ToArray()))(blob),
        ICodabixArray array => array.ToArray(),
        _ => value,
    };

    // Creates the nodes of the server's nodes below the start node (the variables for the Objects folder) that do not exist
    // yet: a folder for an object, a value node for a variable, a command node for a method; their path is the node id.
    private void Browse(OpcClient client, OpcNodeId startId, ICodabixNode target, bool browseChildren)
    {
        var maxNodes = this._devSettingsCache!.MaxBrowsedNodes;
        var deleteOld = this._devSettingsCache.DeleteOldNodesAfterBrowse;
        var count = 0;

        List<(OpcNodeInfo Info, CodabixType? Type, object Children)> Collect(OpcNodeId id, bool recursive)
        {
            var result = new List<(OpcNodeInfo, CodabixType?, object)>();
            foreach (var info in client.BrowseNode(id))
            {
                if (maxNodes > 0 && ++count > maxNodes)
                    break;

                var type = info.Category != OpcNodeCategory.Variable ? null
                    : CodabixType.GetType(info.DataType ?? client.ReadNode(info.Id).Value?.GetType() ?? typeof(string));
                result.Add((info, type, recursive && info.Category == OpcNodeCategory.Object ? Collect(info.Id, true) : new List<(OpcNodeInfo, CodabixType?, object)>()));
            }

            return result;
        }

        var tree = Collect(startId, browseChildren);

        using var nodeLock = this.beltanixService.LockWrite();
        using var transaction = nodeLock.BeginTransaction();

        void Create(ICodabixNode parent, List<(OpcNodeInfo Info, CodabixType? Type, object Children)> items)
        {
            if (deleteOld && (maxNodes <= 0 || count <= maxNodes) && (browseChildren || parent == target))
            {
                foreach (var old in parent.Children.Where(c => !items.Any(i => i.Info.Name.Value == c.Name)).ToList())
                    nodeLock.DeleteNode(old.Identifier);
            }

            foreach (var (info, type, children) in items)
            {
                var node = parent.FindNode(info.Name.Value, CodabixFindNodeOptions.NotRecursive);
                if (node == null)
                {
                    var structure = new CodabixNodeStructure
                    {
                        ParentIdentifier = parent.Identifier,
                        Name = info.Name.Value,
                        DisplayName = info.DisplayName,
                        Path = info.Id.ToString(),
                        PathType = CodabixType.GetType(CodabixTypeCode.String),
                        Type = info.Category switch
                        {
                            OpcNodeCategory.Variable => CodabixNodeType.Value,
                            OpcNodeCategory.Method => CodabixNodeType.Command,
                            _ => CodabixNodeType.Folder,
                        },
                    };
                    if (type != null)
                        structure.ValueType = type;

                    node = nodeLock.CreateNode(structure);
                }

                Create(node, (List<(OpcNodeInfo, CodabixType?, object)>)children);
            }
        }

        Create(target, tree);
        transaction.Commit();
    }
}
