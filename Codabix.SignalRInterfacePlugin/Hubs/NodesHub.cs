/*
 * Exposes the node service to authorized SignalR clients in two ways: request/response methods
 * hand each request to a NodeServiceController built for the calling user, and three streaming
 * methods push value, property or children changes of chosen nodes through an unbounded channel.
 * Every hub method looks up the caller's HubConnection in the shared connection manager, which
 * OnConnectedAsync fills and OnDisconnectedAsync empties, and wraps its work in
 * BeginOperation/EndOperation on that connection's operation tracker. For streams the operation
 * stays open after the method returns. It ends only when the stream's cancellation token fires,
 * which detaches the node event handlers under a shared node lock and completes the channel.
 */
using Codabix.Threading;
using Codabix.Web;
using Codabix.Web.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System.Text;
using System.Threading.Channels;

namespace Codabix.SignalRInterfacePlugin.Hubs;

/// <summary>
/// Without a policy, the attribute only requires an authenticated user; read rights on individual
/// nodes are checked separately for each stream through NodeAccess.
/// </summary>
[Authorize]
internal class NodesHub : Hub {
    private readonly ICodabixNodeService nodeService;
    private readonly ICodabixUserService userService;
    private readonly HubConnectionManager connectionManager;

    /// <summary>
    /// SignalR creates hub instances per invocation, so these services are fetched from the plugin
    /// singleton each time and hold no per-connection state; connection state lives in the
    /// connection manager.
    /// </summary>
    public NodesHub() {
        nodeService = Plugin.Instance.NodeService;
        userService = Plugin.Instance.UserService;
        connectionManager = Plugin.Instance.ConnectionManager;
    }

    /// <summary>
    /// Each request/response method below follows this pattern and relies on
    /// InvokeServiceController for the per-user controller and operation tracking.
    /// </summary>
    public Task<CreateNodeResponse> CreateNode(CreateNodeRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.CreateNode(request));
    }

    public Task<CreateNodesResponse> CreateNodes(CreateNodesRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.CreateNodes(request));
    }

    public override Task OnConnectedAsync() {
        // A connection the manager refuses is aborted. The base call still runs so the hub
        // lifecycle stays consistent.
        if(!connectionManager.TryAddConnection(Context)) {
            Context.Abort();
        }
        return base.OnConnectedAsync();
    }

    public async override Task OnDisconnectedAsync(Exception? exception) {
        // Removing the connection is awaited before the base call, so the manager no longer lists
        // this context once disconnect handling finishes.
        await connectionManager.RemoveConnectionAsync(Context);
        await base.OnDisconnectedAsync(exception);
    }

    /// <summary>
    /// The returned reader stays open until the client cancels the stream or the connection closes.
    /// If ForceUpdate is set, every ValueChanged event is forwarded, not only real value changes.
    /// If CreateSubscription is set, the nodes are also subscribed at the given interval.
    /// </summary>
    public Task<ChannelReader<NodeValueChangedEventArgs>> SubscribeValueChanges(NodeValueSubscriptionParameters parameters, CancellationToken cancellationToken) {
        return CodabixTaskFactory.WrapTaskExecution(async () => {
            HubConnection connection = connectionManager.GetConnection(Context);
            // This operation is not ended in a finally block: on success it must stay open for the
            // stream's lifetime and is ended by the close action registered below; on failure the
            // catch ends it.
            connection.OperationTracker.BeginOperation();
            try {
                Channel<NodeValueChangedEventArgs> channel = Channel.CreateUnbounded<NodeValueChangedEventArgs>();
                bool forceUpdate = parameters.ForceUpdate;
                ICodabixNodeSubscription? subscription = null;
                List<(string Id, ICodabixNode Node)>? nodes;
                if (parameters.CreateSubscription) {
                    // With CreateSubscription and no interval, 500 is used. This is why the
                    // null-forgiving access to Interval later is safe.
                    if (parameters.Interval == null) {
                        parameters.Interval = 500;
                    }
                }

                // Runs once when the stream's cancellation token fires. Handlers are detached
                // under a shared node lock, the same mode used when they were attached. The
                // channel is completed only after the lock is released, so the client's stream
                // ends normally.
                async Task CloseChannelAsync() {
                    ICodabixNodeLock l = await nodeService.EnterLockAsync(CodabixNodeLockMode.Shared);
                    try {
                        // nodes is always assigned by the access check before this close action
                        // can be registered, because a failed check throws first.
                        foreach ((_, ICodabixNode node) in nodes) {
                            node.ValueChanged -= OnValueChanged;
                        }
                        if (subscription != null) {
                            // Clearing the field after unsubscribing keeps a repeated call from
                            // unsubscribing the same subscription twice.
                            l.UnsubscribeNodes(subscription);
                            subscription = null;
                        }
                    }
                    finally {
                        l?.Dispose();
                    }
                    channel.Writer.TryComplete();
                }

                // This is an async void event handler, so no exception may escape it. Any failure
                // of the write, including cancellation of the token passed to WriteAsync,
                // completes the channel with that exception instead, and the client's stream ends
                // with an error.
                async void OnValueChanged(ICodabixNode sender, CodabixNodeValueChangedEventArgs e) {
                    if (e.IsValueChanged || forceUpdate) {
                        try {
                            // Events raised after cancellation but before CloseChannelAsync
                            // detaches the handler are dropped here.
                            if (!cancellationToken.IsCancellationRequested) {
                                await channel.Writer.WriteAsync(new NodeValueChangedEventArgs(sender, e), cancellationToken);
                            }
                        }
                        catch(Exception ex) {
                            channel.Writer.TryComplete(ex);
                        }
                    }
                }

                NodeAccessManager nodeAccessManager = new NodeAccessManager(nodeService, userService);
                // The shared node access is held for the whole lookup, access check and handler
                // attachment, so the node set cannot change between checking and subscribing.
                using (NodeAccess nodeAccess = await nodeAccessManager.EnterNodeAccess(Context.User, CodabixNodeLockMode.Shared)) {
                    // Succeeds only if every requested id exists and the user has read access.
                    // Otherwise errors pairs each failing id with a KeyNotFoundException or
                    // UnauthorizedAccessException.
                    if (nodeAccess.TryFindNodesAndCheckAccess(parameters.Nodes, CodabixUserGroupAccessType.Read, out nodes, out List<(string, Exception)> errors)) {
                        foreach ((_, ICodabixNode node) in nodes) {
                            node.ValueChanged += OnValueChanged;
                        }
                        if (parameters.CreateSubscription) {
                            subscription = nodeAccess.SubscribeNodes(nodes.Select(e => e.Node), parameters.Interval!.Value, parameters.ForceUpdate);
                        }
                    }
                    else {
                        // A HubException's message is passed on to the client. Here it is a fixed
                        // prefix followed by the per-id details from CreateErrorMessage.
                        throw new HubException("A feliratkozáshoz nem létező, vagy hozzáférhetetlen node-ok lettek megadva. " + CreateErrorMessage(errors));
                    }
                }

                // The close action is registered only after setup succeeded. From here on it owns
                // the EndOperation call for this stream.
                RegisterConnectionCloseAction(connection, cancellationToken, CloseChannelAsync);
                return channel.Reader;
            }
            catch {
                connection.OperationTracker.EndOperation();
                throw;
            }
        });
    }

    /// <summary>
    /// Same lifecycle as SubscribeValueChanges, but with no server-side subscription and no
    /// filtering: every PropertyChanged event of the requested nodes is written to the channel.
    /// </summary>
    public Task<ChannelReader<NodePropertyChangedEventArgs>> SubscribePropertyChanges(NodePropertySubscriptionParameters parameters, CancellationToken cancellationToken) {
        return CodabixTaskFactory.WrapTaskExecution(async () => {
            HubConnection connection = connectionManager.GetConnection(Context);
            connection.OperationTracker.BeginOperation();
            try {
                Channel<NodePropertyChangedEventArgs> channel = Channel.CreateUnbounded<NodePropertyChangedEventArgs>();
                List<(string Id, ICodabixNode Node)>? nodes;

                // nodes is assigned by the access check before this can run; the handler is
                // detached under a shared lock, and then the stream is completed.
                async Task CloseChannelAsync() {
                    ICodabixNodeLock l = await nodeService.EnterLockAsync(CodabixNodeLockMode.Shared);
                    try {
                        foreach ((_, ICodabixNode node) in nodes) {
                            node.PropertyChanged -= OnPropertyChanged;
                        }
                    }
                    finally {
                        l?.Dispose();
                    }
                    channel.Writer.TryComplete();
                }

                // Any write failure completes the channel with the exception, because an async
                // void handler must not throw.
                async void OnPropertyChanged(ICodabixNode sender, CodabixNodePropertyChangedEventArgs e) {
                    try {
                        if (!cancellationToken.IsCancellationRequested) {
                            await channel.Writer.WriteAsync(new NodePropertyChangedEventArgs(sender, e), cancellationToken);
                        }
                    }
                    catch(Exception ex) {
                        channel.Writer.TryComplete(ex);
                    }
                }

                NodeAccessManager nodeAccessManager = new NodeAccessManager(nodeService, userService);
                using (NodeAccess nodeAccess = await nodeAccessManager.EnterNodeAccess(Context.User, CodabixNodeLockMode.Shared)) {
                    // On any missing or unreadable id nothing is attached and the HubException
                    // below ends the call.
                    if (nodeAccess.TryFindNodesAndCheckAccess(parameters.Nodes, CodabixUserGroupAccessType.Read, out nodes, out List<(string, Exception)> errors)) {
                        foreach ((_, ICodabixNode node) in nodes) {
                            node.PropertyChanged += OnPropertyChanged;
                        }
                    }
                    else {
                        throw new HubException("A feliratkozáshoz nem létező, vagy hozzáférhetetlen node-ok lettek megadva. " + CreateErrorMessage(errors));
                    }
                }

                RegisterConnectionCloseAction(connection, cancellationToken, CloseChannelAsync);
                return channel.Reader;
            }
            catch {
                connection.OperationTracker.EndOperation();
                throw;
            }
        });
    }

    /// <summary>
    /// Same lifecycle as SubscribePropertyChanges, applied to ChildrenChanged events of the
    /// requested nodes.
    /// </summary>
    public Task<ChannelReader<NodeChildrenChangedEventArgs>> SubscribeChildrenChanges(NodeChildrenSubscriptionParameters parameters, CancellationToken cancellationToken) {
        return CodabixTaskFactory.WrapTaskExecution(async () => {
            HubConnection connection = connectionManager.GetConnection(Context);
            connection.OperationTracker.BeginOperation();
            try {
                Channel<NodeChildrenChangedEventArgs> channel = Channel.CreateUnbounded<NodeChildrenChangedEventArgs>();
                List<(string Id, ICodabixNode Node)>? nodes;

                // Detaches OnChildrenChanged from every requested node under a shared lock, then
                // completes the stream normally.
                async Task CloseChannelAsync() {
                    ICodabixNodeLock l = await nodeService.EnterLockAsync(CodabixNodeLockMode.Shared);
                    try {
                        foreach ((_, ICodabixNode node) in nodes) {
                            node.ChildrenChanged -= OnChildrenChanged;
                        }
                    }
                    finally {
                        l?.Dispose();
                    }
                    channel.Writer.TryComplete();
                }

                // Any write failure completes the channel with the exception, because an async
                // void handler must not throw.
                async void OnChildrenChanged(ICodabixNode sender, CodabixNodeChildrenChangedEventArgs e) {
                    try {
                        if (!cancellationToken.IsCancellationRequested) {
                            await channel.Writer.WriteAsync(new NodeChildrenChangedEventArgs(sender, e), cancellationToken);
                        }
                    }
                    catch (Exception ex) {
                        channel.Writer.TryComplete(ex);
                    }
                }

                NodeAccessManager nodeAccessManager = new NodeAccessManager(nodeService, userService);
                // Lookup, read check and handler attachment happen under one shared node access.
                using (NodeAccess nodeAccess = await nodeAccessManager.EnterNodeAccess(Context.User, CodabixNodeLockMode.Shared)) {
                    if (nodeAccess.TryFindNodesAndCheckAccess(parameters.Nodes, CodabixUserGroupAccessType.Read, out nodes, out List<(string, Exception)> errors)) {
                        foreach ((_, ICodabixNode node) in nodes) {
                            node.ChildrenChanged += OnChildrenChanged;
                        }
                    }
                    else {
                        throw new HubException("A feliratkozáshoz nem létező, vagy hozzáférhetetlen node-ok lettek megadva. " + CreateErrorMessage(errors));
                    }
                }

                RegisterConnectionCloseAction(connection, cancellationToken, CloseChannelAsync);
                return channel.Reader;
            }
            catch {
                connection.OperationTracker.EndOperation();
                throw;
            }
        });
    }

    /// <summary>
    /// When the stream's token is cancelled, runs the cleanup callback as a wrapped task and then
    /// always ends the operation started by the streaming method. Every successful subscription
    /// therefore gets exactly one EndOperation, even if cleanup throws.
    /// </summary>
    private void RegisterConnectionCloseAction(HubConnection connection, CancellationToken cancellationToken, Func<Task> callback) {
        cancellationToken.Register(() => {
            CodabixTaskFactory.WrapTaskExecution(async () => {
                try {
                    await callback();
                }
                finally {
                    connection.OperationTracker.EndOperation();
                }
            }, true);
        });
    }

    /// <summary>
    /// A new controller is created for each call with the caller's ClaimsPrincipal, so every
    /// request is evaluated against the current user's rights. The finally block pairs
    /// BeginOperation with EndOperation whether the controller succeeds or throws.
    /// </summary>
    private Task<T> InvokeServiceController<T>(Func<NodeServiceController, Task<T>> callback) {
        return CodabixTaskFactory.WrapTaskExecution(async () => {
            HubConnection connection = connectionManager.GetConnection(Context);
            connection.OperationTracker.BeginOperation();
            try {
                NodeServiceController nodeServiceController = new NodeServiceController(nodeService, userService, Context.User);
                return await callback(nodeServiceController);
            }
            finally {
                connection.OperationTracker.EndOperation();
            }
        });
    }

    /// <summary>
    /// Quotes each id and separates them with ", ", adding no separator after the element equal to
    /// the sequence's last one. For ["a", "b"] the result is "'a', 'b'"; an empty sequence gives an
    /// empty string.
    /// </summary>
    private string CreateCommaSeparatedList(IEnumerable<string> ids) {
        string last;
        StringBuilder builder = new StringBuilder();
        foreach(string id in ids) {
            last = id;
            builder.AppendFormat("'{0}'", last);
            if(last != ids.Last()) {
                builder.Append(", ");
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Groups the failures by exception type: not-found ids first, then access-denied ids, each as
    /// a prefixed, parenthesized, quoted list ending in a space. For [("x", KeyNotFoundException),
    /// ("y", UnauthorizedAccessException)] it yields the not-found text with ('x') and then the
    /// denied text with ('y'). Errors of other exception types are left out, so the result can be
    /// empty.
    /// </summary>
    private string CreateErrorMessage(IEnumerable<(string, Exception)> errors) {
        IEnumerable<(string, Exception)> keyNotFoundErrors = errors.Where(e => e.Item2 is KeyNotFoundException);
        IEnumerable<(string, Exception)> accessDeniedErrors = errors.Where(e => e.Item2 is UnauthorizedAccessException);
        StringBuilder message = new StringBuilder();
        if (keyNotFoundErrors.Any()) {
            string missingNodeIds = CreateCommaSeparatedList(keyNotFoundErrors.Select(e => e.Item1));
            message.AppendFormat("Nem létnező identifikátor: ({0}) ", missingNodeIds);
        }
        if (accessDeniedErrors.Any()) {
            string prohibitedNodeIds = CreateCommaSeparatedList(accessDeniedErrors.Select(e => e.Item1));
            message.AppendFormat("Hozzáférhetetlen identifikátor: ({0}) ", prohibitedNodeIds);
        }

        return message.ToString();
    }

    /// <summary>
    /// Resolves the ids in order: found nodes go to result and the rest to notFoundIds. Returns
    /// true only when every id resolved, which includes an empty identifier list. No access rights
    /// are checked here.
    /// </summary>
    private bool TryFindNodes(NodeAccess nodeAccess, IEnumerable<string> identifiers, out List<ICodabixNode> result, out List<string> notFoundIds) {
        result = new List<ICodabixNode>();
        notFoundIds = new List<string>();
        foreach (string id in identifiers) {
            ICodabixNode? node = nodeAccess.FindNode(id);
            if (node != null) {
                result.Add(node);
            }
            else {
                notFoundIds.Add(id);
            }
        }
        if (notFoundIds.Count == 0) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Deletion, linking, reading, finding, updating and value access below forward to the
    /// controller method of the same purpose, so their checks and responses are the controller's.
    /// </summary>
    public Task<DeleteNodeResponse> DeleteNode(DeleteNodeRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.DeleteNode(request));
    }

    public Task<DeleteNodesResponse> DeleteNodes(DeleteNodesRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.DeleteNodes(request));
    }

    public Task<DeleteChildNodesResponse> DeleteChildNodes(DeleteChildNodesRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.DeleteChildNodes(request));
    }

    public Task<LinkNodeResponse> LinkNode(LinkNodeRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.LinkNode(request));
    }

    public Task<LinkNodesResponse> LinkNodes(LinkNodesRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.LinkNodes(request));
    }

    public Task<ReadNodeResponse> ReadNode(ReadNodeRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.ReadNode(request));
    }

    public Task<ReadNodesResponse> ReadNodes(ReadNodesRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.ReadNodes(request));
    }

    public Task<ReadChildNodesResponse> ReadChildNodes(ReadChildNodesRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.ReadChildNodes(request));
    }

    public Task<FindNodeResponse> FindNode(FindNodeRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.FindNode(request));
    }

    public Task<FindNodesResponse> Find(FindNodesRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.FindNodes(request));
    }

    public Task<UpdateNodeResponse> UpdateNode(UpdateNodeRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.UpdateNode(request));
    }

    public Task<UpdateNodesResponse> UpdateNodes(UpdateNodesRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.UpdateNodes(request));
    }

    public Task<ReadNodeValueResponse> ReadNodeValue(ReadNodeValueRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.ReadNodeValue(request));
    }

    public Task<ReadNodeValuesResponse> ReadNodeValues(ReadNodeValuesRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.ReadNodeValues(request));
    }

    public Task<ReadNodeValueHistoryResponse> ReadNodeValueHistory(ReadNodeValueHistoryRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.ReadNodeValueHistory(request));
    }

    public Task<ReadNodesValueHistoryResponse> ReadNodesValueHistory(ReadNodesValueHistoryRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.ReadNodesValueHistory(request));
    }

    /// <summary>
    /// Writes go through the controller with the caller's identity, so write permission is enforced
    /// there and not in the hub.
    /// </summary>
    public Task<WriteNodeValueResponse> WriteNodeValue(WriteNodeValueRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.WriteNodeValue(request));
    }

    public Task<WriteNodeValuesResponse> WriteNodeValues(WriteNodeValuesRequest request) {
        return InvokeServiceController((nodeServiceController) => nodeServiceController.WriteNodeValues(request));
    }
}
