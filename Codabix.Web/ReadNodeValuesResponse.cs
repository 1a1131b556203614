/*
 * Collects per-node read results into a batch response, wrapping each raw value in a NodeValue
 * restricted to the property list given at construction.
 */
using System.Collections.Generic;

namespace Codabix.Web;

public partial class ReadNodeValuesResponse : WebBatchResponse<ReadNodeValueResult>
{
    private readonly IEnumerable<ValuePropertyEnum> _properties;

    public ReadNodeValuesResponse(IEnumerable<ValuePropertyEnum> properties = null) : this()
    {
        _properties = properties;
    }

    internal void AddValueResult(string id, CodabixNodeValue codabixNodeValue)
    {
        if (codabixNodeValue != null)
        {
            AddValueResult(id, new NodeValue(codabixNodeValue, _properties));
            return;
        }
        // A null value is still reported for its id, with a null NodeValue, rather than being
        // skipped.
        AddTypedResult(new ReadNodeValueResult(id, null));
    }

    internal void AddValueResult(string id, NodeValue nodeValue)
    {
        AddTypedResult(new ReadNodeValueResult(id, nodeValue));
    }
}
