using System;

namespace Beltanix.Web;

public class ReadDirectoryNode : ReadNode
{
    public ReadDirectoryNode(IBeltanixNode beltanixNode) : base(beltanixNode)
    {
        if (beltanixNode.Type != BeltanixNodeType.Directory)
        {
            throw new InvalidOperationException(
                $"Type must be '{BeltanixNodeType.Directory}', but '{beltanixNode.Type}' was given");
        }
    }
}
