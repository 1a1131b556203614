/*
 * Reads a store file as a table and turns its rows into log entries. Each load empties the entry
 * list, opens a reader on the file, fills a DataTable from all of its rows and passes that table
 * to LoadEntries. If no reader can be opened, the list stays empty and nothing from an earlier
 * load survives.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;

/// <summary>
/// Represents a store file whose table rows are loaded as log entries.
/// </summary>
internal sealed partial class DataTableStore : SiemensStoreFileBase
{
    #region 私有字段

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<LogEntry> entries;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ReadOnlyItemRefList entriesView;

    #endregion

    #region 公开字段

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static readonly string TableFileName = ResourceStrings.GetString(-1055691905);

    #endregion

    #region 构造函数

    public DataTableStore(ProjectStoreDirectoryBase directory, PlcProjectFormat format)
        : base(directory, ResourceStrings.GetString(-1055693487), format)
    {
        entries = new List<LogEntry>();
        // The view wraps the entries list created just above; LoadCore refills that list in place
        // and never replaces it.
        entriesView = new ReadOnlyItemRefList(entries);
    }

    #endregion

    #region 受保护方法

    protected override void LoadCore()
    {
        // Emptied before the open is attempted, so a file that cannot be read yields zero entries.
        entries.Clear();

        TableDataReader reader;
        if (TryOpenReader(out reader))
        {
            try
            {
                DataTable table = new DataTable();
                table.Load(reader);
                LoadEntries(table);
            }
            finally
            {
                // Runs in finally so the reader is closed even when loading the table or
                // LoadEntries throws.
                reader.Close();
            }
        }
    }

    #endregion
}
