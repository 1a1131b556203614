/*
 * Module variable type that reports its entity type through GetEntityTypeDirectly.
 */
using Codabix.AllenBradleyDevicePlugin;
using Codabix.EntityModel;
using Codabix.Plugin;
using Lorvirix;

internal sealed class ModuleVariable : CodabixBasicModuleVariable<ModuleVariable>
{
    protected override CodabixEntityType EntityType => GetEntityTypeDirectly();
}
