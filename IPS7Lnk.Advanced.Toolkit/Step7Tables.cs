using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

// The dBase tables of a STEP 7 project as the project store reads them (each a SiemensStoreFileBase over a .dbf file);
// the column names are those of the tables' STEP 7 V5 layout (ResourceStrings).
internal abstract partial class SiemensStoreFileBase
{
    // the file as text in the project format's encoding
    protected new bool TryRead(out StreamReader reader)
    {
        reader = null;
        if (Storage == null || !Storage.TryOpen(IPS7Lnk.Advanced.ProjectModel.Storage.PlcProjectStorageMode.Read, out Stream stream))
        {
            return false;
        }
        reader = new StreamReader(stream, Format.Encoding);
        return true;
    }

    // the rows of the file as a table
    protected IEnumerable<DataRow> ReadRows()
    {
        if (!TryReadTable(out TableDataReader reader))
        {
            return Array.Empty<DataRow>();
        }
        try
        {
            var table = new DataTable();
            table.Load(reader);
            return table.Rows.Cast<DataRow>().ToArray();
        }
        finally
        {
            reader.Close();
        }
    }

    protected static int Number(DataRow row, int column)
    {
        string name = ResourceStrings.GetString(column);
        if (!row.Table.Columns.Contains(name) || row[name] is DBNull)
        {
            return 0;
        }
        object value = row[name];
        return value is string text ? (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number : 0) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    protected static string Text(DataRow row, int column)
    {
        string name = ResourceStrings.GetString(column);
        return row.Table.Columns.Contains(name) && row[name] is not DBNull ? Convert.ToString(row[name], CultureInfo.InvariantCulture)?.Trim() ?? string.Empty : string.Empty;
    }

    protected static byte[] Data(DataRow row, int column)
    {
        string name = ResourceStrings.GetString(column);
        return row.Table.Columns.Contains(name) && row[name] is byte[] data ? data : null;
    }

    protected static DateTime Date(DataRow row, int column)
    {
        string name = ResourceStrings.GetString(column);
        return row.Table.Columns.Contains(name) && row[name] is DateTime date ? date : DateTime.MinValue;
    }
}

// the programs of a project (an S7 program or a PLC program each: its number and name)
internal sealed class TagTableLoader : ListedRecordFile
{
    public TagTableLoader(ProjectFiles files, PlcProjectFormat format)
        : this(files, ResourceStrings.GetString(-1055694512), format)
    {
    }

    public TagTableLoader(ProjectFiles files, string name, PlcProjectFormat format)
        : base(files, name, format)
    {
    }

    protected override IEnumerable<NamedValueBase> LoadItems()
    {
        return ReadRows().Select(row => new ExtendedEntry(Number(row, -1055691700), Text(row, -1055691701), Number(row, -1055691702), 0, 0, 0, 0, 0, 0, 0)).ToArray();
    }
}

// the links of the programs to their block folders and symbol tables
internal sealed class BlockTableLoader : SiemensStoreFileBase
{
    private readonly List<ProgramReference> references = new List<ProgramReference>();

    public BlockTableLoader(ProjectFiles files, PlcProjectFormat format)
        : base(files, ResourceStrings.GetString(-1055694513), format)
    {
    }

    public IEnumerable<ProgramReference> GetReferences() => references;

    protected override void LoadCore()
    {
        references.Clear();
        references.AddRange(ReadRows().Select(row => new ProgramReference(Number(row, -1055691703), Number(row, -1055691704), Number(row, -1055691705) == BlockFolderType)));
    }

    // the kind of object of a block folder in the link table
    private const int BlockFolderType = 1315838;
}

// the symbol tables of a project: the number, name and directory of each
internal sealed class ReferenceTable : SiemensStoreFileBase
{
    private readonly List<NullEntry> entries = new List<NullEntry>();

    public ReferenceTable(ProjectArchiveStore store, PlcProjectFormat format)
        : base(store, ResourceStrings.GetString(-1055695101), format)
    {
    }

    public IEnumerable<NullEntry> GetEntries() => entries;

    protected override void LoadCore()
    {
        entries.Clear();
        entries.AddRange(ReadRows().Select(row => new NullEntry(Number(row, -1055691706), Text(row, -1055691707), Text(row, -1055691708))));
    }
}

// the blocks of a block folder (its sub-block table: a row per part of a block)
internal sealed class ProjectTableFile : SiemensStoreFileBase
{
    private readonly List<CallableBlock> blocks = new List<CallableBlock>();

    public ProjectTableFile(ProjectStoreBase store, PlcProjectFormat format)
        : base(store, ResourceStrings.GetString(-1055694467), format)
    {
    }

    public IEnumerable<CallableBlock> GetBlocks() => blocks;

    protected override void LoadCore()
    {
        blocks.Clear();
        foreach (DataRow row in ReadRows())
        {
            int number = Number(row, -1055691710);
            if (blocks.All(block => block.GetNumber() != number))
            {
                blocks.Add(new CallableBlock(number, (BlockType)Number(row, -1055691709), Number(row, -1055691711)));
            }
        }
    }
}

// the symbols of a symbol table (name, operand, data type and comment)
internal sealed class ProjectFieldTableFile : SiemensStoreFileBase
{
    private readonly List<ItemRecord> items = new List<ItemRecord>();

    public ProjectFieldTableFile(SingleFileProjectStore store, PlcProjectFormat format)
        : base(store, ResourceStrings.GetString(-1055694754), format)
    {
    }

    public IEnumerable<ItemRecord> GetItems() => items;

    protected override void LoadCore()
    {
        items.Clear();
        items.AddRange(ReadRows().Select(row => new ItemRecord(Text(row, -1055691712), new SymbolOperand(Text(row, -1055691713)), Text(row, -1055691714), Text(row, -1055691715))));
    }
}

// the objects of a station directory (stations, racks, modules: number, kind, the object they belong to, name) and the
// relations between them (a station's programs and interfaces)
internal sealed class StationTableFile : SiemensStoreFileBase
{
    private readonly List<SymbolicBlock> items = new List<SymbolicBlock>();
    private readonly List<FormattedRecord> connections = new List<FormattedRecord>();

    public StationTableFile(CompositeProjectStore store, string name, PlcProjectFormat format)
        : base(store, name, format)
    {
    }

    public IEnumerable<SymbolicBlock> GetItems() => items;

    public IEnumerable<FormattedRecord> GetConnections() => connections;

    protected override void LoadCore()
    {
        items.Clear();
        connections.Clear();
        foreach (DataRow row in ReadRows())
        {
            if (row.Table.Columns.Contains(ResourceStrings.GetString(-1055691720)))
            {
                connections.Add(new FormattedRecord(Number(row, -1055691716), Number(row, -1055691720), (PlcDeviceType)Number(row, -1055691721), Number(row, -1055691722), (PlcDeviceType)Number(row, -1055691723), Number(row, -1055691724), (PlcDeviceType)Number(row, -1055691725)));
            }
            else
            {
                items.Add(new SymbolicBlock(Number(row, -1055691716), (PlcDeviceType)Number(row, -1055691717), Number(row, -1055691718), (PlcDeviceType)Number(row, -1055691719), Text(row, -1055691701), Number(row, -1055691726), Number(row, -1055691727), Number(row, -1055691728)));
            }
        }
    }
}

// the block folders of a program directory (DataTableFileBase: NamedProjectFormat, ProjectModelDirectory)
internal abstract partial class DataTableFileBase
{
    public IEnumerable<ProgramDataBlock> GetBlocks() => blocksReadOnly;

    private void ReadTable(DataTable table)
    {
        foreach (DataRow row in table.Rows)
        {
            blocks.Add(new ProgramDataBlock(Number(row, -1055691700), Number(row, -1055691729), Text(row, -1055691701), Number(row, -1055691702), Number(row, -1055691730), 0, 0, 0, 0, 0, 0, 0, 0));
        }
    }
}

// the parts of the blocks of a block folder (code, interface and local data of each)
internal sealed partial class BlockTableStore
{
    public IEnumerable<ProgramBlockInfo> GetBlockInfos() => blocksView;

    private void LoadBlocks(DataTable table)
    {
        foreach (DataRow row in table.Rows)
        {
            Version.TryParse(Text(row, -1055691735), out Version version);
            blocks.Add(new ProgramBlockInfo(Number(row, -1055691700), (ProjectOwner)Number(row, -1055691731), (BlockType)Number(row, -1055691709), Number(row, -1055691710), Text(row, -1055691732), Text(row, -1055691733), version, Date(row, -1055691736), Date(row, -1055691737), Data(row, -1055691738), Data(row, -1055691739), Data(row, -1055691740)));
        }
    }
}

// the attributes of the objects of a station directory
internal sealed partial class DataTableStore
{
    public IEnumerable<LogEntry> GetEntries() => entriesView;

    private void LoadEntries(DataTable table)
    {
        foreach (DataRow row in table.Rows)
        {
            string text = Text(row, -1055691742);
            entries.Add(new LogEntry(Number(row, -1055691716), (DeviceAttribute)Number(row, -1055691741), text.Length == 0 ? LogValueKind.Value : LogValueKind.Text, text.Length == 0 ? Number(row, -1055691743) : text, text));
        }
    }
}

// the index of the symbol tables: the number of each table and the program it belongs to
internal sealed partial class DataTableStoreFile
{
    public IEnumerable<IndexPair> GetRows() => readOnlyEntries;

    private void LoadRows(DataTable table)
    {
        foreach (DataRow row in table.Rows)
        {
            entries.Add(new IndexPair(Number(row, -1055691744), Number(row, -1055691745)));
        }
    }
}

// the project file (.s7p): its name
internal sealed partial class TextRecordFile
{
    public string ProjectName() => string.IsNullOrWhiteSpace(text) ? Path.GetFileNameWithoutExtension(Name) : text;

    // the name is the text of the file's second line (the first is its header)
    private void ReadText(StreamReader reader)
    {
        header = reader.ReadLine();
        text = reader.ReadLine()?.Trim('\0', ' ');
    }
}

// the network addresses of the stations' interfaces (a binary file of records each starting with a frame header)
internal sealed partial class BinaryRecordFile
{
    public IEnumerable<NamedRecordBase> GetAddresses() => tagsReadOnly;

    private void ReadRecords(StreamReader reader)
    {
        byte[] data;
        using (var buffer = new MemoryStream())
        {
            reader.BaseStream.CopyTo(buffer);
            data = buffer.ToArray();
        }
        byte[] header = DiscoveryPacket.frameHeaderA;
        for (int index = 0; index + header.Length + DiscoveryPacket.frameLength <= data.Length; index++)
        {
            if (!data.AsSpan(index, header.Length).SequenceEqual(header))
            {
                continue;
            }
            // the frame: the station's number, its IP address, subnet mask and gateway
            int offset = index + header.Length;
            int id = BitConverter.ToInt32(data, offset);
            var address = new System.Net.IPAddress(data.AsSpan(offset + 4, 4));
            var mask = new System.Net.IPAddress(data.AsSpan(offset + 8, 4));
            var gateway = new System.Net.IPAddress(data.AsSpan(offset + 12, 4));
            tags.Add(new DiscoveryPacket(id, address.ToString(), address, mask, gateway, System.Net.NetworkInformation.PhysicalAddress.None, null));
            index = offset + DiscoveryPacket.frameLength - 1;
        }
    }
}

// the versions of the programs' entries (ProjectFiles)
internal sealed partial class StubProjectStore
{
    public void SetEntries(IEnumerable<NamedValueBase> entries)
    {
        versions.Clear();
        versions.AddRange(entries.Select(entry => new VersionNumbers(entry.GetValue(0), entry.GetValue(1), entry.GetValue(2))));
    }

    public IEnumerable<VersionNumbers> GetVersions() => versionsView;
}
