namespace Codabix.ComponentModel.Dataflow.Specialized;

/// <summary>
/// Contains extension methods for utilizing <see cref="CodabixNodeRequest"/>.
/// </summary>
public static class CodabixNodeRequestProviderExtensions
{
    /// <summary>
    /// Offers a node status offering.
    /// </summary>
    public static bool OfferNodeStatus(this CodabixDataProvider<CodabixNodeRequest> provider, ICodabixNode node, CodabixNodeValueStatusCode code, string message)
    {
        var nodeValueStatus = new CodabixNodeValueStatus(code, message);
        // A status-only offering: the value part is null and only the status carries information.
        var nodeValue = new CodabixNodeValue(null, nodeValueStatus);
        return provider.OfferNodeValue(node, nodeValue);
    }

    /// <summary>
    /// Asynchronously offers a node status offering.
    /// </summary>
    public static Task<bool> OfferNodeStatusAsync(this CodabixDataProvider<CodabixNodeRequest>.Async provider, ICodabixNode node, CodabixNodeValueStatusCode code, string message)
    {
        var nodeValueStatus = new CodabixNodeValueStatus(code, message);
        var nodeValue = new CodabixNodeValue(null, nodeValueStatus);
        return provider.OfferNodeValueAsync(node, nodeValue);
    }

    /// <summary>
    /// Offers a single node value offering.
    /// </summary>
    public static bool OfferNodeValue(this CodabixDataProvider<CodabixNodeRequest> provider, ICodabixNode node, CodabixNodeValue value)
    {
        // Wraps one node in a one-element WriteValues request with Default in both option slots.
        var nodeValues = new CodabixWriteNodeValueTuple(node, value, provider, CodabixWriteNodeValueOption.Default, CodabixWriteNodeValueOption.Default);
        var request = CodabixNodeRequest.WriteValues.Create(nodeValues);
        // Returns only what Offer reports; the request's Completion is never observed here, so
        // per-node write statuses are not available to the caller.
        return provider.Offer(request);
    }

    /// <summary>
    /// Asynchronously offers a single node value offering.
    /// </summary>
    public static Task<bool> OfferNodeValueAsync(this CodabixDataProvider<CodabixNodeRequest>.Async provider, ICodabixNode node, CodabixNodeValue value)
    {
        var nodeValues = new CodabixWriteNodeValueTuple(node, value, provider, CodabixWriteNodeValueOption.Default, CodabixWriteNodeValueOption.Default);
        var request = CodabixNodeRequest.WriteValues.Create(nodeValues);
        // The returned task is the provider's OfferAsync result; per-node statuses stay on a
        // request the caller never sees.
        return provider.OfferAsync(request);
    }

    /// <summary>
    /// Offers nodes value offering.
    /// </summary>
    public static bool OfferNodeValues(this CodabixDataProvider<CodabixNodeRequest> provider, params CodabixWriteNodeValueTuple[] nodeValues)
    {
        var request = CodabixNodeRequest.WriteValues.Create(nodeValues);
        return provider.Offer(request);
    }

    /// <summary>
    /// Asynchronously offers nodes value offering.
    /// </summary>
    public static Task<bool> OfferNodeValuesAsync(this CodabixDataProvider<CodabixNodeRequest>.Async provider, params CodabixWriteNodeValueTuple[] nodeValues)
    {
        var request = CodabixNodeRequest.WriteValues.Create(nodeValues);
        return provider.OfferAsync(request);
    }
}
