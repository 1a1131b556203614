using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Codabix;
using Codabix.Logging;
using Opc.UaFx;
using Opc.UaFx.Server;
using Lorvirix;

// Builds the OPC UA nodes of the Codabix nodes and keeps them up to date (on the worker thread), checks the user groups.
internal sealed partial class NodeBridgeManager
{
    private volatile bool isStopping;

    public void Start()
    {
        this.WorkerThread.IsBackground = true;
        this.WorkerThread.Start();
    }

    public void Stop()
    {
        this.isStopping = true;
        this.Runtime.GetNodeService().NodeChangeCompleted -= this.CodabixHandlerEvent;

        if (this.WorkerThread.IsAlive)
        {
            this.QueueSignal.Set();
            // a stop under the engine's node lock (the module's detach holds it) must not wait for a worker that waits for
            // that lock: the worker ends by itself once it has the lock (it sees isStopping)
            this.WorkerThread.Join(TimeSpan.FromSeconds(5));
        }

        using (var nodeLock = this.Runtime.GetNodeService().EnterLock(CodabixNodeLockMode.Exclusive))
        using (nodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel.Normal))
        {
            foreach (var subscription in this.NodeSubscriptions)
                nodeLock.UnsubscribeNodes(subscription);
        }

        this.NodeSubscriptions.Clear();
    }

    // Creates the wrapper and the OPC UA node of a Codabix node below the parent (and, if recursive, of its children).
    private NodeWrapper CreateChildNode(NodeWrapper parent, ICodabixNode codabixNode, bool recursive, List<OpcNode>? created)
    {
        var wrapper = new NodeWrapper(this.Runtime, codabixNode, parent);
        var name = new OpcName(codabixNode.Name ?? codabixNode.Identifier.ToString(), this.DefaultNamespaceIndex);
        var parentNode = parent.Node;

        OpcNode node;
        switch (codabixNode.Type)
        {
            case CodabixNodeType.Value:
                var variable = new OpcDataVariableNode(parentNode, name);
                variable.IsWritable = !codabixNode.IsReadOnly;
                if (codabixNode.Value != null)
                {
                    var (value, status) = ToOpcValue(codabixNode.Value);
                    variable.Value = value;
                    variable.Status = status;
                    variable.Timestamp = codabixNode.Value.Timestamp;
                }

                wrapper.History = new HistoryProvider(this.Runtime, wrapper);
                node = variable;
                break;
            case CodabixNodeType.File when codabixNode.Path is string path:
                node = new OpcFileNode(parentNode, name, ReadOnlyFileInfo.Create(new FileInfo(path), !codabixNode.IsReadOnly));
                break;
            default:
                node = new OpcFolderNode(parentNode, name);
                break;
        }

        node.DisplayName = codabixNode.DisplayName ?? codabixNode.Name;
        node.Description = codabixNode.Description;
        node.Tag = wrapper;
        wrapper.Node = node;

        parent.Children.Add(wrapper);
        if (!this.NodeWrappers.TryGetValue(codabixNode, out var wrappers))
            this.NodeWrappers[codabixNode] = wrappers = new List<NodeWrapper>();
        wrappers.Add(wrapper);
        created?.Add(node);

        if (recursive)
        {
            foreach (var child in codabixNode.Children)
                this.CreateChildNode(wrapper, child, true, null);
        }

        return wrapper;
    }

    // Forgets the wrappers of a node and of its children.
    private void RemoveWrapper(NodeWrapper wrapper)
    {
        foreach (var child in wrapper.Children.ToList())
            this.RemoveWrapper(child);

        wrapper.IsDetached = true;
        if (this.NodeWrappers.TryGetValue(wrapper.GetCodabixNode(), out var wrappers))
        {
            wrappers.Remove(wrapper);
            if (wrappers.Count == 0)
                this.NodeWrappers.Remove(wrapper.GetCodabixNode());
        }
    }

    // Brings the children of a wrapper in line with the children of its Codabix node.
    private void SyncChildren(NodeWrapper wrapper)
    {
        var codabixChildren = wrapper.GetCodabixNode().IsDetached ? new List<ICodabixNode>() : wrapper.GetCodabixNode().Children.ToList();

        foreach (var child in wrapper.Children.ToList())
        {
            if (!codabixChildren.Contains(child.GetCodabixNode()))
            {
                wrapper.Children.Remove(child);
                this.RemoveWrapper(child);
                this.RemoveNode(child.Node);
                this.TraceAddressSpace("Removed", child);
            }
        }

        foreach (var codabixChild in codabixChildren)
        {
            if (!wrapper.Children.Any(c => c.GetCodabixNode() == codabixChild))
            {
                var child = this.CreateChildNode(wrapper, codabixChild, true, null);
                this.AddNode(child.Node);
                this.TraceAddressSpace("Added", child);
            }
        }
    }

    // Collects the changes of the node tree for the worker thread (no other lock is taken while the node lock is held).
    private void CodabixHandlerEvent(ICodabixNodeService sender, CodabixNodeChangeCompletedEventArgs e)
    {
        lock (this.Queue)
        {
            foreach (var change in e.Changes)
            {
                if (change.ChangeType == CodabixNodeChangeType.ValueChanged)
                {
                    if (change.Node.Value != null)
                        this.Queue.GetNodeValues(change.Node).Add(change.Node.Value);
                }
                else
                {
                    this.Queue.GetChangedNodes().Add(change.ChangeType == CodabixNodeChangeType.Created || change.ChangeType == CodabixNodeChangeType.Deleted
                        ? change.Node.Parent ?? change.Node
                        : change.Node);

                    if (change.ChangeType == CodabixNodeChangeType.Deleted)
                        this.Queue.GetChangedNodes().Add(change.Node);
                }
            }

            this.QueueSignal.Set();
        }
    }

    // The worker thread: applies the collected values and tree changes to the OPC UA nodes, then runs the queued actions.
    private void ProcessWorkQueue()
    {
        while (true)
        {
            this.QueueSignal.Wait();

            if (this.isStopping)
                break;

            ICodabixNode[] changedNodes;
            KeyValuePair<ICodabixNode, List<CodabixNodeValue>>[] nodeValues;
            Action[] actions;

            lock (this.Queue)
            {
                this.QueueSignal.Reset();
                (changedNodes, nodeValues, actions) = this.Queue.Take();
            }

            try
            {
                lock (base.SyncRoot)
                {
                    if (changedNodes.Length > 0)
                    {
                        using (var nodeLock = this.Runtime.GetNodeService().EnterLock(CodabixNodeLockMode.Shared))
                        {
                            foreach (var codabixNode in changedNodes)
                            {
                                if (!this.NodeWrappers.TryGetValue(codabixNode, out var wrappers))
                                {
                                    // the root's children have no parent (the engine's root node is hidden)
                                    if (codabixNode == this.CodabixRootNode || codabixNode.Parent == null && this.CodabixRootNode.Children.Contains(codabixNode))
                                        this.SyncChildren(this.RootNode);
                                    continue;
                                }

                                foreach (var wrapper in wrappers.ToList())
                                {
                                    if (wrapper.IsDetached)
                                        continue;

                                    if (codabixNode.IsDetached && wrapper.Parent != null)
                                    {
                                        this.SyncChildren(wrapper.Parent);
                                        continue;
                                    }

                                    wrapper.Node.DisplayName = codabixNode.DisplayName ?? codabixNode.Name;
                                    wrapper.Node.Description = codabixNode.Description;
                                    this.SyncChildren(wrapper);
                                }
                            }

                            this.ChangeStopwatch.Reset();
                        }
                    }

                    foreach (var (codabixNode, values) in nodeValues)
                    {
                        if (!this.NodeWrappers.TryGetValue(codabixNode, out var wrappers))
                            continue;

                        foreach (var wrapper in wrappers)
                        {
                            if (!(wrapper.Node is OpcVariableNode variableNode))
                                continue;

                            foreach (var value in values)
                            {
                                var (opcValue, status) = ToOpcValue(value);
                                variableNode.ApplyChanges(opcValue, status, value.Timestamp);
                            }
                        }
                    }
                }
            }
            catch (Exception exception) when (exception.CanCatch())
            {
                this.TraceError(exception, nameof(this.ProcessWorkQueue));
            }

            foreach (var action in actions)
                action();
        }
    }

    // Refreshes the user groups and the access of the nodes (at most once a second, and after a change of the tree).
    private void UpdateUserGroups()
    {
        if (this.ChangeStopwatch.IsRunning && this.ChangeStopwatch.ElapsedMilliseconds < 1000)
            return;

        this.ChangeStopwatch.Restart();
        this.UserGroups = this.Runtime.GetUserService().GetUsers().UserGroups.ToArray();

        foreach (var wrapper in this.NodeWrappers.Values.SelectMany(w => w))
            wrapper.AccessGroups.Clear();

        using (var nodeLock = this.Runtime.GetNodeService().EnterLock(CodabixNodeLockMode.Shared))
        {
            foreach (var group in this.UserGroups)
            {
                if (group.AccessType == CodabixUserGroupAccessType.None)
                    continue;

                foreach (var identifier in group.NodeIdentifiers)
                {
                    var codabixNode = nodeLock.FindNode((CodabixNodeQueryIdentifier)identifier);
                    if (codabixNode == null)
                        continue;

                    // The node and the nodes below it have the group's access, the nodes above it can be read (to be browsed).
                    var below = new Stack<ICodabixNode>();
                    below.Push(codabixNode);
                    while (below.Count > 0)
                    {
                        var current = below.Pop();
                        this.AddAccess(current, group, group.AccessType);
                        foreach (var child in current.Children)
                            below.Push(child);
                    }

                    for (var above = codabixNode.Parent; above != null; above = above.Parent)
                        this.AddAccess(above, group, CodabixUserGroupAccessType.Read);
                }
            }
        }
    }

    private void AddAccess(ICodabixNode codabixNode, ICodabixUserGroup group, CodabixUserGroupAccessType accessType)
    {
        if (!this.NodeWrappers.TryGetValue(codabixNode, out var wrappers))
            return;

        foreach (var wrapper in wrappers)
            wrapper.AccessGroups.Add((group, accessType));
    }

    private static (object? Value, OpcStatusCode Status) ToOpcValue(CodabixNodeValue value)
    {
        var status = value.Status.StatusCode switch
        {
            CodabixNodeValueStatusCode.Good => OpcStatusCode.Good,
            CodabixNodeValueStatusCode.Bad => OpcStatusCode.Bad,
            _ => OpcStatusCode.Uncertain,
        };

        return (value.Value is CodabixBlob blob ? blob.ToArray() : value.Value, status);
    }

    // Null if the value can be written to a Codabix node, else the reason why not.
    private static OpcStatusCode? ToCodabixValue(OpcValue? value, out CodabixNodeValue codabixValue)
    {
        var raw = value?.Value;
        codabixValue = new CodabixNodeValue(raw is byte[] bytes ? new CodabixBlob(bytes) : raw);

        if (raw != null && !(raw is string || raw is bool || raw is DateTime || raw is byte[] || raw.GetType().IsPrimitive || raw is decimal))
            return OpcStatusCode.BadTypeMismatch;

        return null;
    }

    private void TraceError(Exception exception, string operation)
    {
        this.Runtime.Log(CodabixRuntimeLogCategory.Error, $"{operation} failed: {exception.Message}");
    }

    private void TraceTokens(OpcContext context, OpcNodeAccessTokenCollection tokens, string operation, bool isWrite)
    {
        if (!this.Runtime.Diagnostics.LogReadWriteEvents)
            return;

        var user = ((context.Identity as OpcIdentity)?.Token as Opc.Ua.UserNameIdentityToken)?.UserName ?? "anonymous";
        foreach (var token in tokens)
            this.Runtime.Log(CodabixRuntimeLogCategory.Info, $"{operation} by {user}: {token.Node.Id} {token.Attribute}" + (isWrite ? $" = {token.Value?.Value}" : ""));
    }

    private void TraceMonitoredItem(OpcMonitoredItemEventArgs e, string operation)
    {
        if (this.Runtime.Diagnostics.LogMonitoredItemEvents)
            this.Runtime.Log(CodabixRuntimeLogCategory.Info, $"{operation}: {e.Node.Id} (sampling interval {e.Item.SamplingInterval} ms)");
    }

    private void TraceAddressSpace(string operation, NodeWrapper wrapper)
    {
        if (this.Runtime.Diagnostics.LogAddressSpaceChanges)
            this.Runtime.Log(CodabixRuntimeLogCategory.Info, $"{operation}: {wrapper.Node.Id}");
    }

    private sealed partial class WorkQueue
    {
        public List<Action> GetActions() => this.actions;

        public ISet<ICodabixNode> GetChangedNodes() => this.changedNodes;

        public List<CodabixNodeValue> GetNodeValues(ICodabixNode node)
        {
            if (!this.nodeValues.TryGetValue(node, out var values))
                this.nodeValues[node] = values = new List<CodabixNodeValue>();

            return values;
        }

        // Takes what was collected so far.
        public (ICodabixNode[], KeyValuePair<ICodabixNode, List<CodabixNodeValue>>[], Action[]) Take()
        {
            this.isProcessing = true;
            var result = (this.changedNodes.ToArray(), this.nodeValues.ToArray(), this.actions.ToArray());
            this.changedNodes.Clear();
            this.nodeValues.Clear();
            this.actions.Clear();
            return result;
        }
    }

    private sealed partial class NodeWrapper
    {
        public OpcNode Node { get => this.node; set => this.node = value; }

        public NodeWrapper? Parent => this.parent;

        public List<NodeWrapper> Children => this.children;

        public List<(ICodabixUserGroup, CodabixUserGroupAccessType)> AccessGroups => this.accessGroups;

        public List<(OpcMonitoredItem, ICodabixNodeSubscription)> Subscriptions => this.subscriptions ??= new List<(OpcMonitoredItem, ICodabixNodeSubscription)>();

        public HistoryProvider History { get => this.history; set => this.history = value; }

        public bool IsDetached { get => this.isDetached; set => this.isDetached = value; }

        public IEnumerable<NodeWrapper> GetChildren() => this.children;

        public ICodabixNode GetCodabixNode() => this.codabixNode;

        public ServerChannelRuntime GetRuntime() => this.runtime;
    }

    private sealed partial class ReadAccessContext
    {
        public bool CanRead((ICodabixUserGroup Group, CodabixUserGroupAccessType AccessType) entry) =>
            entry.AccessType >= CodabixUserGroupAccessType.Read && entry.Group.Users.Any(this.IsMember ??= this.IsUser);

        private bool IsUser(ICodabixUser user) => this.IsAnonymous ? user.IsAnonymousUser : this.UserName != null && !user.IsAnonymousUser && user.VerifyLoginName(this.UserName);
    }

    private sealed partial class WriteAccessContext
    {
        public bool CanWrite((ICodabixUserGroup Group, CodabixUserGroupAccessType AccessType) entry) =>
            entry.AccessType >= CodabixUserGroupAccessType.Write && entry.Group.Users.Any(this.IsMember ??= this.IsUser);

        private bool IsUser(ICodabixUser user) => this.IsAnonymous ? user.IsAnonymousUser : this.UserName != null && !user.IsAnonymousUser && user.VerifyLoginName(this.UserName);
    }

    // Released by the reads callback and again when the worker thread has applied what came before it.
    private sealed partial class ReadCompletion
    {
        public void Complete(IReadOnlyList<CodabixNodeValue> values) => this.Complete();

        public void Complete()
        {
            lock (this.Gate)
            {
                try
                {
                    this.Signal.Release();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }

    // Released when the worker thread has applied the changes that came before it.
    private sealed partial class WriteCompletion
    {
        public void Complete()
        {
            lock (this.Gate)
            {
                try
                {
                    this.Signal.Release();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }

    public sealed partial class ReadOnlyFileInfo
    {
        public static ReadOnlyFileInfo Create(FileInfo fileInfo, bool isUnlimitedReadWriteAccess) => new ReadOnlyFileInfo(fileInfo, isUnlimitedReadWriteAccess);
    }
}
