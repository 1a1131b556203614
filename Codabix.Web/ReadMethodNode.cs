/*
 * Read view of a method node. The base constructor copies the fields first, then this throws
 * InvalidOperationException if the Type is not Method.
 */
using System;

namespace Codabix.Web;

public class ReadMethodNode : ReadNode
{
    public ReadMethodNode(ICodabixNode beltanixNode) : base(beltanixNode)
    {
        if (beltanixNode.Type != CodabixNodeType.Method)
        {
            throw new InvalidOperationException(
                $"Type must be '{CodabixNodeType.Method}', but '{beltanixNode.Type}' was given");
        }
    }
}
