using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The state of a subscription: its nodes (each with the node the caller passed in when that was a virtual link),
/// the interval, whether every value is wanted, the store it belongs to and whether it is active.
/// </summary>
internal sealed partial class NodeSubscription
{
    /// <summary>Gets the subscribed nodes (resolved node, node the caller passed in or null).</summary>
    internal List<(TreeNode, TreeNode)> NodeList => this.nodes;

    internal IReadOnlyList<(TreeNode, TreeNode)> NodePairs => this.nodes.ToArray();

    internal void SetInterval(int? interval) => this.interval = interval;

    internal void SetForceUpdate(bool forceUpdate) => this.forceUpdate = forceUpdate;

    internal void SetStore(NodeStore store) => this.nodeStore = store;

    /// <summary>Sets whether the subscription is active.</summary>
    internal void SetActive(bool active) => Update(active);

    private void Update(bool active) => this.isDynamic = active;

    /// <summary>Gets whether the subscription is active.</summary>
    internal bool IsActive() => this.isDynamic;

    /// <summary>Gets the node store of the subscription.</summary>
    internal NodeStore GetStore() => this.nodeStore;
}
