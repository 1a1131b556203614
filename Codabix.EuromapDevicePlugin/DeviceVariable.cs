/*
 * Module variable whose entity type comes directly from GetEntityTypeDirectly on the base.
 */
using Codabix.EntityModel;
using Codabix.Plugin;

internal sealed class DeviceVariable : CodabixBasicModuleVariable<DeviceVariable>
{
    protected override CodabixEntityType EntityType
    {
        get { return base.GetEntityTypeDirectly(); }
    }
}
