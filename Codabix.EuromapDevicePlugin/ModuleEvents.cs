/*
 * Groups a module channel's alarm and change-capture entities under an entity named Events that
 * has a read-only key.
 */
using System;
using Codabix;
using Codabix.EntityModel;

[CodabixEntity(
    Name = "Events",
    KeyType = CodabixEntityKeyType.Readonly,
    Description = "Defines the different events which apply to a module channel."
)]
internal sealed class ModuleEvents : CodabixEntityObject
{
    [CodabixEntity(
        Order = 10
    )]
    public ChannelEntity? Alarms
        => GetValue<ChannelEntity?>(nameof(Alarms), null);

    [CodabixEntity(
        Order = 20
    )]
    public ChangeCapture? Changes
        => GetValue<ChangeCapture?>(nameof(Changes), null);

    protected override CodabixEntityType? EntityType
    {
        get
        {
            var binding = Binding;
            // A bound instance takes its entity type from the node's type, path type and value
            // type, and an unbound one falls back to the base type.
            if (binding.IsBound)
            {
                var node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }

            return base.EntityType;
        }
    }
}
