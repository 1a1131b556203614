/*
 * Read view of a file node. After the base constructor copies the fields, it throws
 * InvalidOperationException unless the Type is File.
 */
using System;

namespace Codabix.Web;

public class ReadFileNode : ReadNode
{
    public ReadFileNode(ICodabixNode beltanixNode) : base(beltanixNode)
    {
        if (beltanixNode.Type != CodabixNodeType.File)
        {
            throw new InvalidOperationException(
                $"Type must be '{CodabixNodeType.File}', but '{beltanixNode.Type}' was given");
        }
    }
}
