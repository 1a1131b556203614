/*
 * Returns the entity type fetched through GetEntityTypeDirectly every time EntityType is read.
 */
using Codabix.EntityModel;
using Codabix.Plugin;

internal sealed class EntityTypeModuleVariable : CodabixBasicModuleVariable<EntityTypeModuleVariable>
{
    protected override CodabixEntityType EntityType => GetEntityTypeDirectly();
}
