/*
 * A node container that keeps the caller-supplied read-only list of node entries as given.
 */
#nullable enable
using System.Collections.Generic;

internal sealed class NodeCollection : NodeContainer
{
    private readonly IReadOnlyList<NodeEntry> _nodes;

    public NodeCollection(IReadOnlyList<NodeEntry> nodes)
    {
        _nodes = nodes;
    }
}
