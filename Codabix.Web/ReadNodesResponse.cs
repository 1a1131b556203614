/*
 * Turns nodes into read results for a batch response, applying the property list given at
 * construction to each node.
 */
using System.Collections.Generic;

namespace Codabix.Web;

public partial class ReadNodesResponse : WebBatchResponse<ReadNodeResult>
{
    private readonly IEnumerable<NodePropertyEnum> _properties;

    public ReadNodesResponse(IEnumerable<NodePropertyEnum> properties = null) : this()
    {
        _properties = properties;
    }

    internal void AddNode(ICodabixNode codabixNode)
    {
        ReadNode readNode;
        // Value nodes need ReadValueNode, whose constructors throw for any other node type, so
        // every other type falls back to the plain ReadNode.
        if (codabixNode.Type == CodabixNodeType.Value)
        {
            readNode = new ReadValueNode(codabixNode, _properties);
        }
        else
        {
            readNode = new ReadNode(codabixNode, _properties);
        }

        AddNode(readNode);
    }

    internal void AddNode(ReadNode readNode)
    {
        AddTypedResult(new ReadNodeResult(readNode));
    }
}
