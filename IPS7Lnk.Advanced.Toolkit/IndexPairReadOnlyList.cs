using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Represents a read-only list of index pairs.
/// </summary>
internal sealed class IndexPairReadOnlyList : ReadOnlyCollection<IndexPair>
{
    public IndexPairReadOnlyList(IList<IndexPair> list)
        : base(list)
    {
    }
}
