using Codabix;

/// <summary>
/// Gets the tree node of the node store behind a node a caller passes in (a tree node, a virtual node, or any other
/// node object by its local identifier).
/// </summary>
internal static class NodeResolver
{
    internal static TreeNode GetTreeNode(ICodabixNode node)
    {
        switch (node)
        {
            case null:
                return null;
            case TreeNode treeNode:
                return treeNode;
            case VirtualNode virtualNode:
                return virtualNode.SourceNode;
            default:
                return node.Identifier is { } identifier ? NodeStore.Current?.FindById(identifier.Local) : null;
        }
    }
}

/// <summary>
/// Converts the query identifier a caller passes in into the one the node store looks up.
/// </summary>
internal static class QueryIdentifierConverter
{
    /// <summary>Validates the identifier; a virtual identifier of a single node is looked up by that node's local identifier.</summary>
    internal static CodabixNodeQueryIdentifier Normalize(CodabixNodeQueryIdentifier identifier)
    {
        Lorvirix.Guard.DenyNull(identifier, nameof(identifier), false);
        if (identifier.Value is System.Collections.Generic.IEnumerable<long> ids && System.Linq.Enumerable.Count(ids) == 1)
        {
            return new CodabixNodeQueryIdentifier(System.Linq.Enumerable.First(ids));
        }

        return identifier;
    }
}
