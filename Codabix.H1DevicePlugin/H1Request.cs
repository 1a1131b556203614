using Codabix.EntityModel;
using Codabix.Plugin;

/// <summary>
/// A variable of an H1 channel: its path is the station address it reads and writes (e.g. "DB1.DW 10").
/// </summary>
internal sealed class ModuleVariable : CodabixBasicModuleVariable<ModuleVariable>
{
    protected override CodabixEntityType EntityType => GetEntityTypeDirectly();
}

/// <summary>
/// The variables of an H1 channel.
/// </summary>
internal sealed class H1Request : CodabixBasicModuleVariableCollection<ModuleVariable>
{
}
