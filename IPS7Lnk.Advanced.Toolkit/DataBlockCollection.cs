using System.Collections.ObjectModel;

/// <summary>
/// Represents a collection of program data blocks.
/// </summary>
internal sealed class DataBlockCollection : Collection<ProgramDataBlock>
{
    /// <summary>
    /// Starts empty; items are added through the Collection members.
    /// </summary>
    public DataBlockCollection()
    {
    }
}
