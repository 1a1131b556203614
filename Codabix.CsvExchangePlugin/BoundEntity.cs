/*
 * Entity object whose entity type follows the node it is bound to; writes may touch every property
 * but deletion.
 */
using Codabix;
using Codabix.EntityModel;

[CodabixEntity]
[CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.All, Exclude = CodabixNodePropertyAccess.Delete)]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.All)]
internal sealed class BoundEntity : EntityObjectBase
{
    /// <summary>
    /// When the entity is unbound, the base entity type is used instead.
    /// </summary>
    protected override CodabixEntityType EntityType => Binding.IsBound ? CodabixEntityType.GetType(Binding.Node.Type, Binding.Node.PathType, Binding.Node.ValueType) : base.EntityType;
}
