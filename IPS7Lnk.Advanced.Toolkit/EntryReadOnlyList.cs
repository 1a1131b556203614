using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Read-only view over the given list; edits to that list stay visible here.
/// </summary>
internal sealed class EntryReadOnlyList : ReadOnlyCollection<ProgramBlockInfo>
{
    public EntryReadOnlyList(IList<ProgramBlockInfo> list) : base(list)
    {
    }
}
