/*
 * Codabix module variable for Melsec nodes, taking its entity type directly from the base class.
 */
using Codabix.EntityModel;
using Codabix.Plugin;

internal sealed class MelsecVariable : CodabixBasicModuleVariable<MelsecVariable>
{
    protected override CodabixEntityType EntityType
    {
        get
        {
            return base.GetEntityTypeDirectly();
        }
    }
}
