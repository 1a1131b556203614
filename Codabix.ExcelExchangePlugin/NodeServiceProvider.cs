using Codabix;
using Lorvirix;

internal sealed class NodeServiceProvider
{
    /// <summary>
    /// Assigned only in the constructor and readonly, so never reassigned afterward.
    /// </summary>
    private readonly ICodabixNodeService NodeService;

    public NodeServiceProvider(ICodabixNodeService nodeService)
    {
        Guard.DenyNull(nodeService, StringCache.Get(417939760));
        NodeService = nodeService;
    }
}
