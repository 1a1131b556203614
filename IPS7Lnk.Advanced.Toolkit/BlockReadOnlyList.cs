using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Read-only view over the given list; later changes to that list show through.
/// </summary>
internal sealed class BlockReadOnlyList : ReadOnlyCollection<ItemRecord>
{
    public BlockReadOnlyList(IList<ItemRecord> list) : base(list)
    {
    }
}
