/*
 * Immutable snapshot of records. The input is copied once into an ImmutableArray and exposed as a
 * read-only list.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

internal sealed class ReadOnlyRecordList
{
    private readonly IReadOnlyList<Record> records;

    public ReadOnlyRecordList(IEnumerable<Record> records)
    {
        this.records = ImmutableArray<Record>.Empty.AddRange(records);
    }
}
