using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// BinaryRecordFile uses this to expose its tags read-only; it wraps the list without copying.
/// </summary>
internal sealed class TagReadOnlyList : ReadOnlyCollection<NamedRecordBase>
{
    public TagReadOnlyList(IList<NamedRecordBase> list) : base(list)
    {
    }
}
