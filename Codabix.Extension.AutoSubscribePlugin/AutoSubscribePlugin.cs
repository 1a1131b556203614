namespace Codabix.Extension.AutoSubscribePlugin;

/// <summary>
///     Represents a plugin that automatically subscribes to nodes.
/// </summary>
[CodabixPlugin("21c64a36-7eb3-47a9-a8c7-072c68d3aea5")]
public class AutoSubscribePlugin : CodabixPlugin
{
    /// <summary>
    ///     The node service.
    /// </summary>
    private ICodabixNodeService nodeService;

    /// <summary>
    ///     The event handler for node change completed events.
    /// </summary>
    private EventHandler<ICodabixNodeService, CodabixNodeChangeCompletedEventArgs> nodeServiceNodeChangeCompletedHandler;

    /// <summary>
    ///     The subscriptions by node.
    /// </summary>
    private Dictionary<ICodabixNode, ICodabixNodeSubscription> subscriptionsByNode;

    /// <summary>
    ///     Contains all new nodes which were created but not processed by the first callback in the current cycle
    /// </summary>
    private List<ICodabixNode> firstNodeChangeCompletedNewNodes;

    /// <summary>
    ///     Contains all removed nodes which were removed but not processed by the first callback in the current cycle
    /// </summary>
    private List<ICodabixNode> firstNodeChangeCompletedRemovedNodes;

    /// <summary>
    ///     Contains all changed nodes which were changed but not processed by the first callback in the current cycle
    /// </summary>
    private List<ICodabixNode> firstNodeChangeCompletedChangedNodes;

    /// <inheritdoc />
    protected override void StartCore()
    {
        base.StartCore();

        nodeService = GetService<ICodabixNodeService>();

        subscriptionsByNode = new Dictionary<ICodabixNode, ICodabixNodeSubscription>();

        nodeServiceNodeChangeCompletedHandler = (_, args) => OnNodeChangeCompleted(args);

        using (var nodeLock = nodeService.EnterLock(CodabixNodeLockMode.Write))
        {
            OnNodeChangeCompleted(nodeLock, nodeLock.RootNode, true);

            nodeService.NodeChangeCompleted += nodeServiceNodeChangeCompletedHandler;
        }
    }

    /// <inheritdoc />
    protected override void StopCore()
    {
        using (var nodeLock = nodeService.EnterLock(CodabixNodeLockMode.Write))
        {
            nodeService.NodeChangeCompleted -= nodeServiceNodeChangeCompletedHandler;

            foreach (var subscription in subscriptionsByNode)
                nodeLock.UnsubscribeNodes(subscription.Value);
        }

        subscriptionsByNode = null;
        nodeServiceNodeChangeCompletedHandler = null;
        firstNodeChangeCompletedNewNodes = null;
        firstNodeChangeCompletedRemovedNodes = null;
        firstNodeChangeCompletedChangedNodes = null;

        base.StopCore();
    }

    /// <inheritdoc />
    protected override LicenseCodeParameters GetFallbackLicenseParameters(bool canUseEvaluationParameters)
    {
        return new LicenseCodeParameters();
    }

    /// <summary>
    ///     Called when a node or its children are changed.
    /// </summary>
    /// <param name="nodeLock">The node lock.</param>
    /// <param name="node">The node that is changed.</param>
    /// <param name="onlyWithChildren">Whether to include child nodes.</param>
    private void OnNodeChangeCompleted(ICodabixNodeLock nodeLock, ICodabixNode node, bool onlyWithChildren)
    {
        if (node.Identifier != null && !node.Type.IsFolderNode() && node.HistoryOptions.IsSet(CodabixNodeHistoryOptions.Enabled | CodabixNodeHistoryOptions.AutoSubscribe))
        {
            // a changed node that is subscribed already gets a new subscription (its interval may have changed)
            if (subscriptionsByNode.Remove(node, out var previousSubscription))
                nodeLock.UnsubscribeNodes(previousSubscription);

            var subscription = nodeLock.SubscribeNodes(new[] { node }, node.HistoryInterval, !node.HistoryOptions.HasFlag(CodabixNodeHistoryOptions.Enabled | CodabixNodeHistoryOptions.AllValues));
            subscriptionsByNode.Add(node, subscription);
        }

        if (onlyWithChildren)
            foreach (var childNode in node.RealChildren)
                OnNodeChangeCompleted(nodeLock, childNode, true);
    }

    /// <summary>
    ///     Called when node changes are completed.
    /// </summary>
    /// <param name="args">The event arguments.</param>
    private void OnNodeChangeCompleted(CodabixNodeChangeCompletedEventArgs args)
    {
        if (!args.ApplyChanges)
            return;

        if (firstNodeChangeCompletedNewNodes == null || firstNodeChangeCompletedRemovedNodes == null || firstNodeChangeCompletedChangedNodes == null)
        {
            firstNodeChangeCompletedNewNodes = new List<ICodabixNode>();
            firstNodeChangeCompletedRemovedNodes = new List<ICodabixNode>();
            firstNodeChangeCompletedChangedNodes = new List<ICodabixNode>();

            args.NodeLock.ScheduleAction(
                () =>
                {
                    var newNodes = firstNodeChangeCompletedNewNodes
                        .Concat(firstNodeChangeCompletedChangedNodes)
                        .Concat(firstNodeChangeCompletedRemovedNodes)
                        .Where(x => x.Identifier != null && !x.Type.IsFolderNode() && x.HistoryOptions.IsSet(CodabixNodeHistoryOptions.Enabled | CodabixNodeHistoryOptions.AutoSubscribe))
                        .ToList();

                    // the next change starts a new cycle
                    firstNodeChangeCompletedNewNodes = firstNodeChangeCompletedRemovedNodes = firstNodeChangeCompletedChangedNodes = null;

                    foreach (var newNode in newNodes)
                        OnNodeChangeCompleted(args.NodeLock, newNode, true);

                    foreach (var node in subscriptionsByNode.ToList())
                        if (node.Key.IsDetached)
                        {
                            subscriptionsByNode.Remove(node.Key);
                            args.NodeLock.UnsubscribeNodes(node.Value);
                        }
                },
                false);
        }

        foreach (var newNode in args.Changes.Where(x => x.ChangeType == CodabixNodeChangeType.New).Select(x => x.Node))
            firstNodeChangeCompletedNewNodes.Add(newNode);

        foreach (var removedNode in args.Changes.Where(x => x.ChangeType == CodabixNodeChangeType.Removed).Select(x => x.Node))
            if (!firstNodeChangeCompletedNewNodes.Contains(removedNode) && !firstNodeChangeCompletedRemovedNodes.Contains(removedNode))
                firstNodeChangeCompletedRemovedNodes.Add(removedNode);

        foreach (var changedNode in args.Changes.Where(x => x.ChangeType == CodabixNodeChangeType.Changed).Select(x => x.Node))
        {
            var newNodeIndex = firstNodeChangeCompletedNewNodes.IndexOf(changedNode);
            var removedNodeIndex = firstNodeChangeCompletedRemovedNodes.IndexOf(changedNode);

            if (removedNodeIndex >= 0)
                firstNodeChangeCompletedRemovedNodes.RemoveAt(removedNodeIndex);

            if (newNodeIndex >= 0)
                firstNodeChangeCompletedNewNodes.RemoveAt(newNodeIndex);

            firstNodeChangeCompletedChangedNodes.Add(changedNode);
        }
    }

    /// <summary>
    ///     Called when the node service's node change is completed.
    /// </summary>
    /// <param name="service">The node service.</param>
    /// <param name="args">The event arguments.</param>
    private void OnNodeChangeCompleted(ICodabixNodeService service, CodabixNodeChangeCompletedEventArgs args)
    {
        OnNodeChangeCompleted(args);
    }
}
