#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

internal sealed partial class ReadOnlyItemList
{
    private readonly IReadOnlyList<TextBuffer> _items;

    public ReadOnlyItemList(IEnumerable<TextBuffer> items)
    {
        _items = ImmutableArray<TextBuffer>.Empty.AddRange(items);
    }
}
