/*
 * Loads a table-backed store file into a list of index pairs. LoadCore clears the list and asks
 * TryReadTable for a TableDataReader. When one is returned, it loads all rows into a
 * System.Data.DataTable and hands that table to LoadRows.
 */
using System.Collections.Generic;

internal sealed partial class DataTableStoreFile
    : SiemensStoreFileBase
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public static readonly string TableName = ResourceStrings.caa(-1055691905);

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private List<IndexPair> entries;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private IndexPairReadOnlyList readOnlyEntries;

    public DataTableStoreFile(ProjectArchiveStore project, IPS7Lnk.Advanced.ProjectModel.PlcProjectFormat projectFormat)
        : base(project, ResourceStrings.caa(-1055694824), projectFormat)
    {
        entries = new List<IndexPair>();
        readOnlyEntries = new IndexPairReadOnlyList(entries);
    }

    protected override void LoadCore()
    {
        // Clearing first means that when no table can be read, the list ends up empty rather than
        // keeping rows from an earlier load.
        entries.Clear();

        TableDataReader _reader;
        // When TryReadTable returns false, nothing is loaded and no reader needs closing.
        if (this.TryReadTable(out _reader))
        {
            try
            {
                System.Data.DataTable _data = new System.Data.DataTable();
                _data.Load(_reader);
                LoadRows(_data);
            }
            finally
            {
                // Closing in finally releases the reader's streams even when DataTable.Load or
                // LoadRows throws.
                _reader.Close();
            }
        }
    }
}
