using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

// The directories of a STEP 7 project store (Step7ProjectStore) and what each hands on to the store.

// the hardware configuration: the stations (the objects that belong to the project) with their racks and modules
internal sealed partial class ProjectDirectoryStore
{
    public ReadOnlyBlockCollection GetStations() => rootItemsReadOnly;

    public ReadOnlyBlockCollection GetItems() => itemsReadOnly;

    // the attributes of the objects (their network addresses, names, versions)
    private void UpdateItems(SymbolicBlock[] orderedItems)
    {
        foreach (LogEntry attribute in GetDirectories().OfType<CompositeProjectStore>().SelectMany(store => store.GetAttributes()))
        {
            SymbolicBlock item = orderedItems.FirstOrDefault(candidate => candidate.GetId() == attribute.GetControllerId());
            item?.GetAttributes().Add(attribute);
        }
    }

    private sealed partial class DelegateCache
    {
        private IEnumerable<SymbolicBlock> GetDirectoryItems(CompositeProjectStore store) => store.GetItems();

        private SymbolicBlock SelectDirectoryItem(CompositeProjectStore store, SymbolicBlock item) => item;

        private int GetItemOrder(SymbolicBlock item) => item.GetId();

        private IEnumerable<FormattedRecord> GetDirectoryFiles(CompositeProjectStore store) => store.GetFiles();

        private FormattedRecord SelectDirectoryFile(CompositeProjectStore store, FormattedRecord file) => file;

        private int GetFileOrder(FormattedRecord file) => file.GetSourceNumber();

        // the relations of an object to another (not those of the project itself)
        private bool IsFileIncluded(FormattedRecord file) => file.GetSourceType() != PlcDeviceType.Project && file.GetSourceNumber() != 0;

        // the object an object belongs to
        private Pair<int, PlcDeviceType> GetItemGroupKey(SymbolicBlock item) => new Pair<int, PlcDeviceType>(item.GetParentNumber(), item.GetParentType());

        private Triplet<int, PlcDeviceType, SymbolicBlock[]> CreateGroup(IGrouping<Pair<int, PlcDeviceType>, SymbolicBlock> group)
        {
            return new Triplet<int, PlcDeviceType, SymbolicBlock[]>(group.Key.First(), group.Key.Second(), group.ToArray());
        }

        // the objects that belong to the project are its stations
        private bool IsRootGroup(Triplet<int, PlcDeviceType, SymbolicBlock[]> group) => group.GetSecond() == PlcDeviceType.Project;
    }

    private sealed partial class ItemGroupSlot
    {
        public bool IsParent(SymbolicBlock item) => item.GetId() == group.GetFirst() && item.GetDeviceType() == group.GetSecond();
    }

    private sealed partial class FileCapture
    {
        // the object the relation starts at; the relation becomes one of its records
        public bool Matches(SymbolicBlock item)
        {
            if (item.GetId() != file.GetSourceNumber())
            {
                return false;
            }
            item.GetRecords().Add(file);
            return true;
        }
    }
}

internal sealed partial class LogEntry
{
    public int GetControllerId() => controllerId;

    public DeviceAttribute GetAttribute() => dbType;

    public object GetValue() => value;
}

// the network configuration: the stations' interfaces with their addresses
internal sealed partial class ProjectStoreFolder
{
    public TagReadOnlyList GetDevices() => readOnlyRecords;
}

// the programs and their links to block folders
internal sealed partial class ProjectFiles
{
    public ReadOnlyEntryCollection GetEntries() => readOnlyEntries;

    public IEnumerable<ProgramReference> GetReferences() => blocks.GetReferences();
}

internal abstract partial class ListedRecordFile
{
    public ReadOnlyEntryCollection GetEntries() => tagsReadOnly;
}

// the block folders of the programs
internal sealed partial class ProjectDirectory
{
    public FolderReadOnlyList GetBlocks() => readOnlyDataBlocks;

    public NodeReadOnlyList GetCallables() => readOnlyBlocks;
}

// the symbol tables of the programs
internal sealed partial class ProjectArchiveStore
{
    public ReadOnlyEntryList GetEntries() => entriesView;

    private sealed partial class EntryLookup
    {
        public bool MatchesFile(NullEntry entry) => entry.GetNumber() == current.GetKey();
    }

    private sealed partial class EntryMatcher
    {
        public bool MatchesDirectory(NullEntry entry) => entry.GetNumber() == candidate.GetKey();
    }

    private sealed partial class ChildFileSelector
    {
        public IEnumerable<ItemRecord> SelectChildren(SingleFileProjectStore directory) => directory.GetEntry().GetBlocks();

        public ItemRecord Combine(SingleFileProjectStore directory, ItemRecord item) => item;
    }
}

internal sealed partial class SingleFileProjectStore
{
    public NullEntry GetEntry() => entry;
}

// a block folder: its blocks, their parts added to each
internal abstract partial class ProjectStoreBase
{
    public ProjectTableFile GetSymbolFile() => symbols;

    public IEnumerable<CallableBlock> GetCallables() => dataBlock.GetCallables();
}

// the project's settings: its languages (code pages)
internal sealed partial class SiemensProjectDirectory
{
    public CodePageFormat GetSettings() => projectFile;

    public CodePageFormat GetFileFormat() => projectFile;
}

internal sealed partial class CodePageFormat
{
    public override Encoding Encoding => GetEncodings().First();
}

internal sealed partial class Step7ProjectStore
{
    // the devices of the stations, made anew from the directories read
    public void LoadDirectories()
    {
        _Devices.Clear();
        foreach (IPlcDevice device in GetDevices())
        {
            _Devices.Add(device);
        }
    }
}

internal sealed partial class ProjectDefaults
{
    public NetworkEndpoint Endpoint
    {
        get => endpoint;
        set => endpoint = value;
    }
}

// The format of a STEP 7 project (a directory with its .s7p project file; the tables' text in the project's code page).
internal sealed class DefaultProjectFileFormat : PlcProjectFileFormat
{
    private static readonly IPlcProjectFileFormatType formatType = PlcProjectFileFormatType.Of<DefaultProjectFileFormat>(ResourceStrings.GetString(-1055694165), TextRecordFile.FileName);

    public DefaultProjectFileFormat()
        : base(formatType)
    {
        Encoding = CodePageFormat.DefaultEncoding;
    }

    public static IPlcProjectFileFormatType GetFormatType() => formatType;
}

// The format of the settings-file projects (sections of name=value entries, SettingsFileProjectStore).
internal sealed class DefaultFileFormat : PlcProjectFileFormat
{
    private static readonly IPlcProjectFileFormatType formatType = PlcProjectFileFormatType.Of<DefaultFileFormat>(ResourceStrings.GetString(-1055694166), ResourceStrings.GetString(-1055694167));

    public DefaultFileFormat()
        : base(formatType)
    {
        Encoding = Encoding.UTF8;
    }

    public static IPlcProjectFileFormatType GetFormatType() => formatType;
}

internal sealed partial class Utf8ProjectFormat
{
    public static IPlcProjectFileFormatType GetInstance() => formatType;
}

internal sealed partial class SettingsFileProjectStore
{
    public static readonly string DefaultStoreName = ResourceStrings.GetString(-1055694168);
}

// the settings-file projects (DefaultFileFormat)
internal sealed class DefaultStoreFileFactory : PlcProjectStoreFileFactory
{
    public DefaultStoreFileFactory()
        : base(DefaultFileFormat.GetFormatType())
    {
    }

    protected override PlcProjectStoreFile CreateCore(PlcProjectStorage storage, PlcProjectFileFormat format)
    {
        return format is DefaultFileFormat ? new SettingsFileProjectStore(storage) : null;
    }
}

// the STEP 7 project file (.s7p) on its own: a STEP 7 project is the directory that holds it, which
// SiemensStoreDirectoryFactory makes the store of; a project file without that directory makes none
internal sealed class SiemensStoreFileFactory : PlcProjectStoreFileFactory
{
    public SiemensStoreFileFactory()
        : base(DefaultProjectFileFormat.GetFormatType())
    {
    }

    protected override PlcProjectStoreFile CreateCore(PlcProjectStorage storage, PlcProjectFileFormat format)
    {
        return null;
    }
}

// PLC projects on the settings-file documents (IProjectDocument)
internal sealed class DocumentProjectFactory : IPlcProjectFactory
{
    private static DocumentProjectFactory instance;

    private DocumentProjectFactory()
    {
    }

    public static DocumentProjectFactory GetInstance() => instance ??= new DocumentProjectFactory();

    public PlcProject Create(IPlcProjectStore store) => store is IProjectDocument document ? new InternalPlcProject(document) : null;
}

// PLC projects on the project libraries (IProjectLibrary: SettingsFileProjectStore)
internal sealed class StoreBackedProjectFactory : IPlcProjectFactory
{
    private static StoreBackedProjectFactory instance;

    private StoreBackedProjectFactory()
    {
    }

    public static StoreBackedProjectFactory GetInstance() => instance ??= new StoreBackedProjectFactory();

    public PlcProject Create(IPlcProjectStore store) => store is IProjectLibrary library ? new ProjectHandle(library) : null;
}

internal sealed partial class StoreProviderProjectFactory
{
    public static StoreProviderProjectFactory GetInstance() => instance ??= new StoreProviderProjectFactory();
}

internal sealed partial class DefaultProjectFactory
{
    public static DefaultProjectFactory GetInstance() => instance ??= new DefaultProjectFactory();
}
