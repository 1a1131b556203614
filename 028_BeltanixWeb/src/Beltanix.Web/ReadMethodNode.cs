using System;

namespace Beltanix.Web;

public class ReadMethodNode : ReadNode
{
    public ReadMethodNode(IBeltanixNode beltanixNode) : base(beltanixNode)
    {
        if (beltanixNode.Type != BeltanixNodeType.Method)
        {
            throw new InvalidOperationException(
                $"Type must be '{BeltanixNodeType.Method}', but '{beltanixNode.Type}' was given");
        }
    }
}
