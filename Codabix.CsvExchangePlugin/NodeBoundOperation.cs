/*
 * Abstract node operation tied to one node; it passes its list of file actions to the base class.
 */
using System.Collections.Generic;

using Codabix;

internal abstract partial class NodeBoundOperation : NodeOperationBase
{
    private readonly ICodabixNode _node;

    public NodeBoundOperation(ICodabixNode node, List<(FileServerSyncAction syncAction, ICodabixNode actionNode, object? actionValue)> fileActions)
        : base(fileActions)
    {
        _node = node;
    }
}
