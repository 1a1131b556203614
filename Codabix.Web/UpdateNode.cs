/*
 * Update payload for a node, read and written with Newtonsoft through DiscriminatorConverter using
 * the "type" property, while the TypeMapping attributes pair each discriminator string with its
 * subclass, such as "folder" with UpdateFolderNode. Type re-exposes the base property as a
 * nullable pass-through.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Codabix.Web;

[JsonConverter(typeof(DiscriminatorConverter), "type")]
[KnownType(typeof(UpdateValueNode))]
[KnownType(typeof(UpdateFolderNode))]
[KnownType(typeof(UpdateDirectoryNode))]
[KnownType(typeof(UpdateFileNode))]
[KnownType(typeof(UpdateMethodNode))]
[TypeMapping(typeof(UpdateValueNode), "value")]
[TypeMapping(typeof(UpdateFolderNode), "folder")]
[TypeMapping(typeof(UpdateDirectoryNode), "directory")]
[TypeMapping(typeof(UpdateFileNode), "file")]
[TypeMapping(typeof(UpdateMethodNode), "method")]
public class UpdateNode : BaseNode
{
    /// <summary>
    /// The type of the node to be updated.
    /// </summary>
    public new CodabixNodeType? Type
    {
        get => base.Type;
        set => base.Type = value;
    }
}
