#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

internal sealed partial class StringTable
{
    private readonly IReadOnlyList<String> _columns;
    private readonly IReadOnlyList<IReadOnlyList<String>> _rows;

    public StringTable(IReadOnlyList<String> columns, IReadOnlyList<IReadOnlyList<String>> rows)
    {
        _columns = columns;
        _rows = rows;
    }
}
