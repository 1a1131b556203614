#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

internal sealed partial class StringTable
{
    private readonly IReadOnlyList<String> _identification;
    private readonly IReadOnlyList<IReadOnlyList<String>> _features;

    public StringTable(IReadOnlyList<String> identification, IReadOnlyList<IReadOnlyList<String>> features)
    {
        _identification = identification;
        _features = features;
    }
}
