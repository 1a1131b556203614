using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

// The records of a STEP 7 project's tables (symbols, stations, modules, programs) and the lists and stores that hold
// them, written from their callers in the project store (Step7ProjectStore and its directories).

// a record of a table with a number and a name and up to eight numbers more (a program, a symbol table, a block)
internal abstract class NamedValueBase
{
    private readonly int id;
    private readonly string name;
    private readonly int[] values;

    protected NamedValueBase(int id, string name, params int[] values)
    {
        this.id = id;
        this.name = name;
        this.values = values;
    }

    public int GetId() => id;

    public string GetName() => name;

    public int GetValue(int index) => index < values.Length ? values[index] : 0;

    public override string ToString() => string.Format(ResourceStrings.GetString(-1055692118), name, id);
}

// a record of a table with a number, a name and a kind (a station's device)
internal abstract partial class NamedRecordBase
{
    private readonly int id;
    private readonly string name;
    private readonly int kind;

    protected NamedRecordBase(int id, string name, int kind)
    {
        this.id = id;
        this.name = name;
        this.kind = kind;
    }

    public int GetId() => id;

    public string GetName() => name;

    public int GetKind() => kind;

    public override string ToString() => string.Format(ResourceStrings.GetString(-1055692118), name, id);
}

// the station a discovered device answered for
internal sealed class StationInfo
{
    private readonly string name;

    public StationInfo(string name)
    {
        this.name = name;
    }

    public string GetName() => name;

    public override string ToString() => name;
}

// a symbol of a symbol table: its name, address, data type and comment
internal sealed class ItemRecord
{
    private readonly string name;
    private readonly SymbolOperand address;
    private readonly string typeName;
    private readonly string description;

    public ItemRecord(string name, SymbolOperand address, string typeName, string description)
    {
        this.name = name;
        this.address = address;
        this.typeName = typeName;
        this.description = description;
    }

    public string GetName() => name;

    public SymbolOperand GetAddress() => address;

    public string GetTypeName() => typeName;

    public string GetDescription() => description;

    public override string ToString() => string.Format(ResourceStrings.GetString(-1055692357), name, typeName);
}

internal enum ItemState
{
    None,
    Loaded,
    Referenced,
    TransmittAndReceive,
    TransmittOnly,
    ReceiveOnly
}

// whom a block's interface entry belongs to (the kinds of declarations of a block)
internal enum ProjectOwner
{
    None,
    Input,
    Output,
    InOut,
    Static,
    Temp,
    Pointer,
    Timer
}

internal sealed class ReadOnlyBlockCollection : ReadOnlyCollection<SymbolicBlock>
{
    public ReadOnlyBlockCollection(IList<SymbolicBlock> list) : base(list)
    {
    }
}

internal sealed class ReadOnlyEntryCollection : ReadOnlyCollection<NamedValueBase>
{
    public ReadOnlyEntryCollection(IList<NamedValueBase> list) : base(list)
    {
    }
}

internal sealed class ReadOnlyEntryList : ReadOnlyCollection<NullEntry>
{
    public ReadOnlyEntryList(IList<NullEntry> list) : base(list)
    {
    }
}

internal sealed class ReadOnlyItemRefList : ReadOnlyCollection<LogEntry>
{
    public ReadOnlyItemRefList(IList<LogEntry> list) : base(list)
    {
    }
}

internal sealed class NamedValueCollection : Collection<NamedValueBase>
{
}

internal sealed class TableEntryCollection : Collection<FormattedRecord>
{
}

internal sealed class TagCollection : Collection<NamedRecordBase>
{
}

internal sealed class PlcItemCollection : Collection<CallableBlock>
{
}

// the kind of value a log entry holds
internal enum LogValueKind
{
    None,
    Value,
    Text
}

// A station's directory of a STEP 7 project (one of the numbered directories of the station store): its objects
// (stations, racks, modules: SymbolicBlock), their relations (FormattedRecord) and attributes (LogEntry).
internal sealed partial class CompositeProjectStore : ProjectStoreDirectoryBase
{
    private readonly StationTableFile objectTable;
    private readonly StationTableFile relationTable;
    private readonly DataTableStore attributeTable;

    public CompositeProjectStore(ProjectDirectoryStore store, string name, PlcProjectFormat format)
        : base(store, name, format)
    {
        objectTable = new StationTableFile(this, ResourceStrings.GetString(-1055693966), format);
        relationTable = new StationTableFile(this, ResourceStrings.GetString(-1055693967), format);
        attributeTable = new DataTableStore(this, format);
    }

    public IEnumerable<SymbolicBlock> GetItems() => objectTable.GetItems();

    public IEnumerable<FormattedRecord> GetFiles() => relationTable.GetConnections();

    public IEnumerable<LogEntry> GetAttributes() => attributeTable.GetEntries();

    protected override PlcProjectStoreFile GetStoreFile(string name)
    {
        foreach (SiemensStoreFileBase file in new SiemensStoreFileBase[] { objectTable, relationTable, attributeTable })
        {
            if (name.Equals(file.Name, StringComparison.OrdinalIgnoreCase))
            {
                return file;
            }
        }
        return base.GetStoreFile(name);
    }
}

// The directory of a project's block descriptions below the program directory.
internal sealed class DirectoryProjectStore : ProjectStoreDirectoryBase
{
    private readonly ProjectModelDirectory modelTable;

    public DirectoryProjectStore(ProjectDirectory directory, PlcProjectFormat format)
        : base(directory, ResourceStrings.GetString(-1055693822), format)
    {
        modelTable = new ProjectModelDirectory(this, format);
    }

    public IEnumerable<ProgramDataBlock> GetDataBlocks() => modelTable.GetBlocks();

    protected override PlcProjectStoreFile GetStoreFile(string name)
    {
        if (name.Equals(modelTable.Name, StringComparison.OrdinalIgnoreCase))
        {
            return modelTable;
        }
        return base.GetStoreFile(name);
    }
}

// The base of the fixed directories of the program directory: its block table and the directory of each program's
// blocks (one numbered directory each, a ProjectStoreFile).
internal abstract class StoreDirectoryBase : ProjectStoreDirectoryBase
{
    private readonly NamedProjectFormat blockTable;
    private readonly Dictionary<string, ProjectStoreFile> programs;

    protected StoreDirectoryBase(ProjectDirectory directory, string name, PlcProjectFormat format)
        : base(directory, name, format)
    {
        blockTable = new NamedProjectFormat((StoreDirectoryEntry)this, format);
        programs = new Dictionary<string, ProjectStoreFile>(StringComparer.OrdinalIgnoreCase);
    }

    public IEnumerable<ProgramDataBlock> GetDataBlocks() => blockTable.GetBlocks();

    public IEnumerable<CallableBlock> GetBlocks()
    {
        return GetDirectories().OfType<ProjectStoreFile>().SelectMany(program => program.GetCallables());
    }

    protected override PlcProjectStoreFile GetStoreFile(string name)
    {
        if (name.Equals(blockTable.Name, StringComparison.OrdinalIgnoreCase))
        {
            return blockTable;
        }
        return base.GetStoreFile(name);
    }

    protected override PlcProjectStoreDirectory GetStoreDirectory(string name)
    {
        if (int.TryParse(name, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int id))
        {
            ProgramDataBlock block = blockTable.GetBlocks().FirstOrDefault(item => item.GetNumber() == id);
            if (block != null)
            {
                if (!programs.TryGetValue(name, out ProjectStoreFile program))
                {
                    program = new ProjectStoreFile((StoreDirectoryEntry)this, name, Format, block);
                    programs.Add(name, program);
                }
                return program;
            }
        }
        return base.GetStoreDirectory(name);
    }
}

// A section of a settings file (ConfigDocument): its name, the comment lines before it and its entries.
internal sealed class ConfigSection
{
    private readonly string name;
    private readonly List<string> flags;
    private readonly List<LabeledValue> entries;

    public ConfigSection(string name)
    {
        this.name = name;
        flags = new List<string>();
        entries = new List<LabeledValue>();
    }

    public string GetSectionName() => name;

    public IEnumerable<string> GetFlags() => flags;

    public IEnumerable<LabeledValue> GetEntries() => entries;

    public void AddFlags(IEnumerable<string> values)
    {
        flags.AddRange(values);
    }

    public void AddEntry(LabeledValue entry)
    {
        entries.Add(entry);
    }

    public LabeledValue FindEntry(string entryName)
    {
        return entries.FirstOrDefault(entry => string.Equals(entry.GetName(), entryName, StringComparison.OrdinalIgnoreCase));
    }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        foreach (string flag in flags)
        {
            builder.Append(ResourceStrings.GetString(-1055688476)).AppendLine(flag);
        }
        builder.Append('[').Append(name).AppendLine("]");
        foreach (LabeledValue entry in entries)
        {
            builder.AppendLine(entry.ToString());
        }
        return builder.ToString();
    }
}

// The settings file a project library was read from: its sections by name.
internal sealed class ConfigReader
{
    private readonly ConfigDocument document;

    public ConfigReader(ConfigDocument document)
    {
        Guard.NotNull(document, ResourceStrings.GetString(-1055687355));
        this.document = document;
    }

    public ConfigDocument GetDocument() => document;

    public ConfigSection GetSection(string name) => document.GetSection(name);
}
