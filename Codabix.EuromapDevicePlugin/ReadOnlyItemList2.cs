/*
 * Immutable snapshot of timestamped flags. The input is copied once into an ImmutableArray and
 * exposed as a read-only list.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

internal sealed partial class ReadOnlyItemList2
{
    private readonly IReadOnlyList<TimestampedFlag> items;

    public ReadOnlyItemList2(IEnumerable<TimestampedFlag> items)
    {
        this.items = ImmutableArray<TimestampedFlag>.Empty.AddRange(items);
    }
}
