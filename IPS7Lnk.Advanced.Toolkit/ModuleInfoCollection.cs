using System.Collections.ObjectModel;

/// <summary>
/// Represents a collection of program block descriptions.
/// </summary>
internal sealed class ModuleInfoCollection : Collection<ProgramBlockInfo>
{
    /// <summary>
    /// Starts empty; CallableBlock creates one for each block.
    /// </summary>
    public ModuleInfoCollection()
    {
    }
}
