using System;

namespace Beltanix.Web;

public class ReadFolderNode : ReadNode
{
    public ReadFolderNode(IBeltanixNode beltanixNode) : base(beltanixNode)
    {
        if (beltanixNode.Type != BeltanixNodeType.Folder)
        {
            throw new InvalidOperationException(
                $"Type must be '{BeltanixNodeType.Folder}', but '{beltanixNode.Type}' was given");
        }
    }
}
