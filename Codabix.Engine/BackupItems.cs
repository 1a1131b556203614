using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An item produced by scanning a backup source (a project or a backup archive): the data index, the project settings,
/// a file, the table list, a table, a table row or a sequence value.
/// </summary>
internal interface ScanItem
{
}

/// <summary>
/// An item of the project databases (the table list, a table, a table row or a sequence value).
/// </summary>
internal interface BackupItem : ScanItem
{
}

/// <summary>
/// The items of a backup source, in the order in which they are transferred to the target.
/// Each derived source lists <see cref="IEnumerable{T}"/> itself and supplies its own <c>GetEnumerator</c>.
/// </summary>
internal abstract class BackupSourceBase : IEnumerable<ScanItem>
{
    /// <summary>
    /// Returns an enumerator over the items of the source (the derived source's own enumerator).
    /// </summary>
    public IEnumerator<ScanItem> GetEnumerator() => ((IEnumerable<ScanItem>)this).GetEnumerator();

    IEnumerator<ScanItem> IEnumerable<ScanItem>.GetEnumerator() => throw new System.NotSupportedException();

    IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<ScanItem>)this).GetEnumerator();
}
