using System;

namespace Codabix.Web;

// The node kinds of the create and update requests. The "type" property of the JSON selects the class
// (CreateNodeConverter looks it up through CoreNodeValueAttribute; the OpenAPI schema through TypeMappingAttribute).

[CoreNodeValue(CodabixNodeType.Value)]
public partial class CreateValueNode
{
}

[CoreNodeValue(CodabixNodeType.Folder)]
public class CreateFolderNode : CreateNode
{
}

[CoreNodeValue(CodabixNodeType.Directory)]
public class CreateDirectoryNode : CreateNode
{
}

[CoreNodeValue(CodabixNodeType.Method)]
public class CreateMethodNode : CreateNode
{
}

[CoreNodeValue(CodabixNodeType.File)]
public class CreateFileNode : CreateNode
{
}

public class UpdateFolderNode : UpdateNode
{
}

public class UpdateDirectoryNode : UpdateNode
{
}

public class UpdateMethodNode : UpdateNode
{
}

public class UpdateFileNode : UpdateNode
{
}

/// <summary>
/// Marks the class that a node of the given type is read into from JSON.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class CoreNodeValueAttribute : Attribute
{
    public CoreNodeValueAttribute(CodabixNodeType type)
    {
        Type = type;
    }

    public CodabixNodeType Type { get; }
}
