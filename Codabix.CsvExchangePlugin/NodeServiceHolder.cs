/*
 * Wraps one node service, which must not be null.
 */
using Codabix;

using Lorvirix;

internal sealed partial class NodeServiceHolder
{
    private readonly ICodabixNodeService _nodeService;

    public NodeServiceHolder(ICodabixNodeService nodeService)
    {
        Guard.DenyNull(nodeService, nameof(nodeService));

        _nodeService = nodeService;
    }
}
