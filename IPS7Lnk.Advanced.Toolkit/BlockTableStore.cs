/*
 * Reads a store file as a table and turns its rows into program block descriptions. Each load
 * empties the block list, opens a reader on the file, pulls every row into a DataTable and passes
 * that table to LoadBlocks. If no reader can be opened, the list stays empty and nothing from an
 * earlier load is kept.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;

/// <summary>
/// Represents a store file whose table rows are loaded as program block descriptions.
/// </summary>
internal sealed partial class BlockTableStore : SiemensStoreFileBase
{
    #region 私有字段

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<ProgramBlockInfo> blocks;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private EntryReadOnlyList blocksView;

    #endregion

    #region 公开字段

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static readonly string TableFileName = ResourceStrings.GetString(-1055691905);

    #endregion

    #region 构造函数

    public BlockTableStore(ProjectStoreBase store, PlcProjectFormat format)
        : base(store, ResourceStrings.GetString(-1055694488), format)
    {
        blocks = new List<ProgramBlockInfo>();
        // The view is built once over the blocks list, so LoadCore clears and refills that same
        // list in place instead of assigning a new one.
        blocksView = new EntryReadOnlyList(blocks);
    }

    #endregion

    #region 受保护方法

    protected override void LoadCore()
    {
        // Clearing comes first, so a failed or skipped open leaves zero blocks instead of stale
        // ones.
        blocks.Clear();

        TableDataReader reader;
        if (TryOpenReader(out reader))
        {
            try
            {
                DataTable table = new DataTable();
                table.Load(reader);
                LoadBlocks(table);
            }
            finally
            {
                // Sits in finally so the reader is closed even when DataTable.Load or LoadBlocks
                // throws.
                reader.Close();
            }
        }
    }

    #endregion
}
