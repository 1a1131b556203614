/*
 * Read view of a directory node. The base constructor copies the node's fields first, then this
 * throws InvalidOperationException if the Type is not Directory.
 */
using System;

namespace Codabix.Web;

public class ReadDirectoryNode : ReadNode
{
    public ReadDirectoryNode(ICodabixNode beltanixNode) : base(beltanixNode)
    {
        if (beltanixNode.Type != CodabixNodeType.Directory)
        {
            throw new InvalidOperationException(
                $"Type must be '{CodabixNodeType.Directory}', but '{beltanixNode.Type}' was given");
        }
    }
}
