/*
 * Read view of a folder node. The base constructor copies the fields first, then this throws
 * InvalidOperationException if the Type is not Folder.
 */
using System;

namespace Codabix.Web;

public class ReadFolderNode : ReadNode
{
    public ReadFolderNode(ICodabixNode beltanixNode) : base(beltanixNode)
    {
        if (beltanixNode.Type != CodabixNodeType.Folder)
        {
            throw new InvalidOperationException(
                $"Type must be '{CodabixNodeType.Folder}', but '{beltanixNode.Type}' was given");
        }
    }
}
