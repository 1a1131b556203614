using Codabix.Plugin;

/// <summary>
/// The variables (tags) of an Allen-Bradley channel.
/// </summary>
internal sealed class AllenBradleyModule : CodabixBasicModuleVariableCollection<ModuleVariable>
{
}
