using IPS7Lnk.Advanced.ProjectModel;

/// <summary>
/// Represents a fixed sub directory of a project directory.
/// </summary>
internal sealed class StoreDirectoryEntry : StoreDirectoryBase
{
    /// <summary>
    /// The name comes from a fixed resource string, so every instance maps to the same sub
    /// directory.
    /// </summary>
    public StoreDirectoryEntry(ProjectDirectory directory, PlcProjectFormat format)
        : base(directory, ResourceStrings.GetString(-1055693925), format)
    {
    }
}
