#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

internal sealed partial class KeyValueCollection : OutcomeSource<IReadOnlyList<OperationResult>>
{
    private readonly List<NamedPayloadException> _lines;

    public KeyValueCollection(String command, IEnumerable<KeyValuePair<String, Object?>> values) : base(command)
    {
        _lines = new List<NamedPayloadException>(values.Select(v => new NamedPayloadException(v.Key, v.Value)));
    }
}
