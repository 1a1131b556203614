/*
 * Entity for event data in the Codabix entity model. It allows read, write and sync but not
 * create, and lets every property be written except origin, root and remove. It adds a Path
 * property kept in the base class's value store, and takes its entity type from the bound node
 * when there is one.
 */
using Codabix.EntityModel;

namespace Codabix.OpcUa.ClientDevicePlugin;

[CodabixEntity]
[CodabixEntityOperationAccess(
    Include = CodabixNodeOperationAccess.Read | CodabixNodeOperationAccess.Write | CodabixNodeOperationAccess.Sync,
    Exclude = CodabixNodeOperationAccess.Create)]
[CodabixEntityWriteAccess(
    Include = CodabixNodePropertyAccess.All,
    Exclude = CodabixNodePropertyAccess.Origin | CodabixNodePropertyAccess.Root | CodabixNodePropertyAccess.Remove)]
public class OpcClientDeviceEventData : OpcClientDeviceEventDataCollection
{
    [CodabixEntity]
    public string Path
    {
        // The value is looked up under the key "Path" with null as the default; the ! only
        // silences the nullable warning.
        get => GetValue<string>(nameof(Path), null)!;
        set => SetValue(nameof(Path), value);
    }

    protected override CodabixEntityType EntityType
    {
        get
        {
            var binding = Binding;
            // When bound, the type is built from the node's type, path type and value type; when
            // unbound, the base type is used.
            if ( binding.IsBound )
            {
                var node = binding.Node!;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }

            return base.EntityType;
        }
    }
}
