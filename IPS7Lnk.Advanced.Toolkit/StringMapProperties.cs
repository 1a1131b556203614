using System.Collections.Generic;

/// <summary>
/// Represents a string table that is backed by a dictionary.
/// </summary>
[System.Reflection.Preserve]
internal sealed class StringMapProperties : StringTable
{
    private readonly Dictionary<string, string> values;

    internal StringMapProperties(Dictionary<string, string> values)
    {
        Guard.ArgumentNotNull(values, ResourceStrings.GetString(-1055687355), false);
        // Kept by reference after the null check, so later changes to the dictionary show in this
        // table.
        this.values = values;
    }
}
