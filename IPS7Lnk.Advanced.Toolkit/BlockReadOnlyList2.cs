using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Represents a read-only list of index pairs.
/// </summary>
internal sealed class BlockReadOnlyList2 : ReadOnlyCollection<IndexPair>
{
    public BlockReadOnlyList2(IList<IndexPair> list)
        : base(list)
    {
    }
}
