using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Read-only wrapper; it shares the given list rather than copying it.
/// </summary>
internal sealed class ItemReadOnlyList : ReadOnlyCollection<VersionNumbers>
{
    public ItemReadOnlyList(IList<VersionNumbers> list) : base(list)
    {
    }
}
