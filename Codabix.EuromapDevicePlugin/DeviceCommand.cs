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

internal abstract partial class OutcomeSource<T> : BaseRequest
{
    public OutcomeSource(String command) : base(command)
    { }

    protected Outcome<T> CurrentOutcome
    {
        get => (Outcome<T>)GetResponse();
        set => SetResponse(value);
    }

    public Outcome<T> GetOutcome()
    {
        return CurrentOutcome;
    }
}

internal sealed partial class KeyValueCollection : OutcomeSource<IReadOnlyList<OperationResult>>
{
    private readonly List<NamedPayloadException> _lines;

    public KeyValueCollection(String command, IEnumerable<KeyValuePair<String, Object?>> values) : base(command)
    {
        _lines = new List<NamedPayloadException>(values.Select(v => new NamedPayloadException(v.Key, v.Value)));
    }
}
