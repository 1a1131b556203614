using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The state of a subscription: its nodes (each with the node the caller passed in when that was a virtual link),
/// the interval, whether every value is wanted, the store it belongs to and whether it is active.
/// </summary>
internal sealed partial class NodeSubscription
{
    /// <summary>Gets the subscribed nodes (resolved node, node the caller passed in or null).</summary>
    internal List<(TreeNode, TreeNode)> clh => this.nodes;

    internal IReadOnlyList<(TreeNode, TreeNode)> NodePairs => this.nodes.ToArray();

    internal void atx(int? interval) => this.interval = interval;

    internal void atx(bool forceUpdate) => this.forceUpdate = forceUpdate;

    internal void atx(NodeStore store) => this.nodeStore = store;

    /// <summary>Sets whether the subscription is active.</summary>
    internal void aty(bool active) => Update(active);

    private void Update(bool active) => this.isDynamic = active;

    /// <summary>Gets whether the subscription is active.</summary>
    internal bool cpn() => this.isDynamic;

    /// <summary>Gets the node store of the subscription.</summary>
    internal NodeStore cpm() => this.nodeStore;
}
