using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;

internal abstract partial class DataTableFileBase : SiemensStoreFileBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static readonly string ResourceName = ResourceStrings.GetString(-1055691905);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<ProgramDataBlock> blocks;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FolderReadOnlyList blocksReadOnly;

    protected DataTableFileBase(ProjectStoreDirectoryBase directory, string name, PlcProjectFormat format) : base(directory, name, format)
    {
        blocks = new List<ProgramDataBlock>();
        blocksReadOnly = new FolderReadOnlyList(blocks);
    }

    /// <summary>
    /// Blocks are cleared first, so a missing table leaves an empty list rather than blocks from an
    /// earlier load.
    /// </summary>
    protected override void LoadCore()
    {
        blocks.Clear();
        if (TryReadTable(out TableDataReader reader))
        {
            try
            {
                // The whole reader is loaded into a DataTable before ReadTable parses it. The
                // reader is closed afterwards even if loading or parsing throws.
                DataTable table = new DataTable();

                table.Load(reader);
                ReadTable(table);
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
