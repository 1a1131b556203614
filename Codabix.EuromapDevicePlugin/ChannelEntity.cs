/*
 * Entity keyed by name that exposes alarm channel settings and an event log entry. It allows
 * delete and full property write access, minus one fixed set of excluded property flags.
 */
using Codabix;
using Codabix.EntityModel;

[CodabixEntity(KeyType = CodabixEntityKeyType.Name)]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.Delete)]
[CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.Full, Exclude = (CodabixNodePropertyAccess)805309440)]
internal sealed class ChannelEntity : CodabixEntityObject
{
    [CodabixEntity(Order = 10)]
    [CodabixEntityType(typeof(AlarmChannelSettings))]
    public AlarmChannelSettings Settings => base.GetValue<AlarmChannelSettings>(TextLookup.yg(-715692625), null);

    [CodabixEntity(Order = 20)]
    public EventLogEntry Data => base.GetValue(TextLookup.yg(-715692663), (EventLogEntry)null);

    protected override CodabixEntityType EntityType
    {
        get
        {
            // When the entity is bound to a node, its type is built from that node's type, path
            // type and value type, so it follows the node. An unbound entity falls back to the
            // base entity type.
            var binding = base.Binding;
            if (binding.IsBound)
            {
                var node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }
            return base.EntityType;
        }
    }
}
