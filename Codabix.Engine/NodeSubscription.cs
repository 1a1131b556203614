/*
 * Subscription to a set of nodes, stored as pairs whose first elements are exposed through Nodes,
 * with an optional interval and a force-update flag.
 */
using System.Collections.Generic;
using System.Linq;
using Codabix;

internal sealed partial class NodeSubscription : ICodabixNodeSubscription
{
    private NodeStore nodeStore;
    private readonly List<(TreeNode, TreeNode)> nodes;
    private int? interval;
    private bool forceUpdate;
    private bool isDynamic;

    public NodeSubscription()
    {
        this.nodes = new List<(TreeNode, TreeNode)>();
        // The list is created first so that it exists when Update(true) runs.
        Update(true);
    }

    public int? Interval => this.interval;
    public bool ForceUpdate => this.forceUpdate;
    
    public IEnumerable<ICodabixNode> Nodes => this.NodePairs.Select(static c => c.Item1);
}
