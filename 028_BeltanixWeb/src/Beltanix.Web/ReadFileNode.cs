using System;

namespace Beltanix.Web;

public class ReadFileNode : ReadNode
{
    public ReadFileNode(IBeltanixNode beltanixNode) : base(beltanixNode)
    {
        if (beltanixNode.Type != BeltanixNodeType.File)
        {
            throw new InvalidOperationException(
                $"Type must be '{BeltanixNodeType.File}', but '{beltanixNode.Type}' was given");
        }
    }
}
