using System.Collections.ObjectModel;

/// <summary>
/// Plain mutable collection of ItemRecord with no checks on insert, removal or duplicates.
/// </summary>
internal sealed class BlockCollection : Collection<ItemRecord>
{
    public BlockCollection()
    {
    }
}
