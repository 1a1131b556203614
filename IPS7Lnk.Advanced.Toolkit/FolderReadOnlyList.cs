using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// DataTableFileBase uses this to expose its block list without allowing callers to edit it.
/// </summary>
internal sealed class FolderReadOnlyList : ReadOnlyCollection<ProgramDataBlock>
{
    public FolderReadOnlyList(IList<ProgramDataBlock> list) : base(list)
    {
    }
}
