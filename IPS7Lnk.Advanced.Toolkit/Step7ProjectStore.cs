/*
 * Turns a stored PLC project into devices ready for use. The constructor creates six sub-stores
 * that share the store's format. The directory and file lookups route names to those sub-stores.
 * Loading then runs in a fixed order: settings first, then base loading, then program linking,
 * then device attachment, then the device collection is rebuilt. Each station becomes a
 * SimaticDevice with an endpoint taken from a discovery packet and its CPU module. Its scalar
 * values come from program symbol records, and its object types are built recursively from data
 * block and user-defined type definitions.
 */
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

sealed partial class Step7ProjectStore : ProjectStoreDirectoryBase, ProjectStoreImpl, IPlcProjectDataStore, IPlcProjectStore
{
    private ProjectDirectory _BlockStore;
    /// <summary>
    /// Holds only the result of the last LoadCore; it is cleared and refilled each time, so it
    /// stays empty until the first load.
    /// </summary>
    private PlcDeviceCollection _Devices;
    private SiemensProjectDirectory _SettingsStore;
    private ProjectStoreFolder _DeviceStore;
    private ProjectDirectoryStore _StationStore;
    /// <summary>
    /// Stays null until GetStoreFile first sees a file whose extension matches
    /// TextRecordFile.FileName; it is created lazily there.
    /// </summary>
    private TextRecordFile _ProjectFile;
    /// <summary>
    /// Cache for ProjectName; null means "derive from the project file on next read".
    /// </summary>
    private string _ProjectName;
    private ProjectFiles _SymbolStore;
    private ProjectArchiveStore _ArchiveStore;

    public Step7ProjectStore(PlcProjectStorage storage) : base(storage, new DefaultProjectFileFormat())
    {
        // Format comes from the base constructor, so every sub-store below shares the same file
        // format instance as this store.
        var format = this.Format;
        this._BlockStore = new ProjectDirectory(this, format);
        this._SettingsStore = new SiemensProjectDirectory(this, format);
        this._DeviceStore = new ProjectStoreFolder(this, format);
        this._StationStore = new ProjectDirectoryStore(this, format);
        this._SymbolStore = new ProjectFiles(this, format);
        this._ArchiveStore = new ProjectArchiveStore(this, format);

        // Starts empty and is only populated by LoadCore.
        this._Devices = new PlcDeviceCollection();
    }

    public ProjectDirectory GetBlockStore() => this._BlockStore;

    public PlcDeviceCollection Devices => this._Devices;

    public SiemensProjectDirectory GetSettingsStore() => this._SettingsStore;

    public ProjectStoreFolder GetDeviceStore() => this._DeviceStore;

    public ProjectDirectoryStore GetStationStore() => this._StationStore;

    /// <summary>
    /// Returns null until GetStoreFile has created the project file, which normally happens during
    /// base loading.
    /// </summary>
    public TextRecordFile GetProjectFile()
    {
        return this._ProjectFile;
    }

    public string ProjectName
    {
        get
        {
            // If the project file is still null the name stays null, and the lookup is retried on
            // the next read rather than cached as missing. Setting null through the setter also
            // forces a fresh lookup.
            if (this._ProjectName == null)
            {
                this._ProjectName = this._ProjectFile?.ProjectName();
            }
            return this._ProjectName;
        }
        set => this._ProjectName = value;
    }

    public ProjectFiles GetSymbolStore() => this._SymbolStore;

    public ProjectArchiveStore GetArchiveStore() => this._ArchiveStore;

    /// <summary>
    /// Matches the requested name case-insensitively against each sub-store's Name in a fixed
    /// order, and returns the first hit. Names that match none fall through to the base lookup. For
    /// example, if the block store's name were "Blocks", a request for "BLOCKS" would return
    /// _BlockStore.
    /// </summary>
    protected override PlcProjectStoreDirectory GetStoreDirectory(string directoryName)
    {
        if (directoryName.Equals(this._BlockStore.Name, StringComparison.OrdinalIgnoreCase))
        {
            return this._BlockStore;
        }
        else if (directoryName.Equals(this._SettingsStore.Name, StringComparison.OrdinalIgnoreCase))
        {
            return this._SettingsStore;
        }
        else if (directoryName.Equals(this._DeviceStore.Name, StringComparison.OrdinalIgnoreCase))
        {
            return this._DeviceStore;
        }
        else if (directoryName.Equals(this._StationStore.Name, StringComparison.OrdinalIgnoreCase))
        {
            return this._StationStore;
        }
        else if (directoryName.Equals(this._SymbolStore.Name, StringComparison.OrdinalIgnoreCase))
        {
            return this._SymbolStore;
        }
        else if (directoryName.Equals(this._ArchiveStore.Name, StringComparison.OrdinalIgnoreCase))
        {
            return this._ArchiveStore;
        }
        return base.GetStoreDirectory(directoryName);
    }

    protected override PlcProjectStoreFile GetStoreFile(string fileName)
    {
        // The extension is compared without its dot and in lower case, so a name ending in ".XYZ"
        // is compared as "xyz". The rest of the name is ignored at this step.
        if (Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant() == TextRecordFile.FileName)
        {
            // Only the first matching file name creates the cached project file; its name is fixed
            // from then on.
            if (this._ProjectFile == null)
            {
                this._ProjectFile = new TextRecordFile(this, fileName, this.Format);
            }
            // This is an exact, case-sensitive comparison. A second file with the same extension
            // but a different name is not cached and goes to the base lookup instead.
            if (this._ProjectFile.Name == fileName)
            {
                return this._ProjectFile;
            }
        }
        return base.GetStoreFile(fileName);
    }

    protected override void LoadCore()
    {
        // Settings are loaded before anything else. CreateDynamicType later reads the text
        // encoding for block symbols from this settings store.
        this._SettingsStore.Load();
        base.LoadCore();

        // Programs must be linked before devices are built, because GetDevices reads each
        // station's program through GetProgramEntries. AssignDevices adds device items to
        // stations, and GetDevices later scans those items for a DiscoveryPacket.
        this.LoadPrograms();
        this.AssignDevices();

        // Clearing first keeps a repeated load from duplicating devices. GetDevices is an
        // iterator, so the station-to-device conversion actually runs inside this loop.
        this._Devices.Clear();
        foreach (var device in this.GetDevices())
        {
            this._Devices.Add(device);
        }
    }

    /// <summary>
    /// Attaches each device from the device store to the first station that has a record with both
    /// the same device type and the same id. A device with no matching record is left unattached.
    /// </summary>
    private void AssignDevices()
    {
        var stations = this._StationStore.GetStations();
        foreach (var device in this._DeviceStore.GetDevices())
        {
            // Searches every record of every station for each device, so the cost grows with
            // devices × stations × records.
            var station = (from candidate in stations
                           from record in candidate.GetRecords()
                           let recordType = record.GetDeviceType()
                           where recordType == device.GetDeviceType() && record.GetId() == device.GetId()
                           select candidate).FirstOrDefault();
            if (station != null)
            {
                station.GetItems().Add(device);
            }
        }
    }

    /// <summary>
    /// For every station record of type Program or PlcProgram, finds the symbol entry with the same
    /// id and links it to the station. It then wraps the entry, together with its blocks and
    /// archive entry, in a program object that is set on the station.
    /// </summary>
    private void LoadPrograms()
    {
        var stations = this._StationStore.GetStations();
        var entries = this._SymbolStore.GetEntries();
        this._BlockStore.GetBlocks();
        var archiveEntries = this._ArchiveStore.GetEntries();

        foreach (var station in stations)
        {
            foreach (var record in station.GetRecords())
            {
                // The record id doubles as the program id: it is matched against symbol entries,
                // archive entries and reference source ids.
                var programId = record.GetId();
                var recordType = record.GetDeviceType();
                if (recordType == PlcDeviceType.Program || recordType == PlcDeviceType.PlcProgram)
                {
                    var program = entries.FirstOrDefault(item => item.GetId() == programId);
                    // Records without a matching symbol entry are skipped and their state is left
                    // unchanged.
                    if (program != null)
                    {
                        station.GetPrograms().Add(program);
                        record.SetState(ItemState.Loaded);
                        // An archive entry is optional; when none has the program's id,
                        // NullEntry.Empty is attached instead of null.
                        var archiveEntry = archiveEntries.FirstOrDefault(item => item.GetId() == programId);
                        var blocks = this.GetProgramBlocks(program.GetId()).ToArray();
                        // Program records get a SiemensBlock and PlcProgram records get a
                        // PlcProgramNode. Only PlcProgramNode is picked up later by
                        // GetProgramEntries, so only PlcProgram records feed types and objects
                        // into devices.
                        if (recordType == PlcDeviceType.Program)
                        {
                            var block = new SiemensBlock(program.GetId(), program);
                            block.SetBlocks(blocks);
                            block.SetEntry(archiveEntry ?? NullEntry.Empty);
                            station.SetProgram(block);
                        }
                        else if (recordType == PlcDeviceType.PlcProgram)
                        {
                            var node = new PlcProgramNode(program.GetId(), program);
                            node.SetBlocks(blocks);
                            node.SetEntry(archiveEntry ?? NullEntry.Empty);
                            station.SetProgram(node);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Yields one SimaticDevice per station, lazily. A device is kept when its station is an
    /// S7-300, S7-400 or S7-400H type, or when the station's programs produced at least one object;
    /// all other stations are dropped.
    /// </summary>
    private IEnumerable<IPlcDevice> GetDevices()
    {
        var stations = this._StationStore.GetStations();

        // One layout instance is shared by every station and every type built during this
        // enumeration.
        var typeLayout = new PlcTypeLayout(PlcTypeLayoutKind.QualifiedName);
        foreach (var station in stations)
        {
            bool isPlc = station.GetDeviceType() == PlcDeviceType.Simatic_S7300
                || station.GetDeviceType() == PlcDeviceType.Simatic_S7400
                || station.GetDeviceType() == PlcDeviceType.Simatic_S7400H;
            // Used as the address only when a CPU module exists but no discovery packet was found.
            var ipAddress = System.Net.IPAddress.Loopback;
            IPDeviceEndPoint endPoint = null;
            var packet = station.GetItems().OfType<DiscoveryPacket>().FirstOrDefault();
            var module = (from child in station.GetModules()
                          let childType = child.GetDeviceType()
                          where childType == PlcDeviceType.Cpu
                          select child).FirstOrDefault();
            // Endpoint rules: a packet supplies the address; a CPU module supplies rack and slot.
            // For example, a packet plus a CPU in rack 0, slot 2 gives the packet's address with
            // Rack 0 and Slot 2. A CPU with no packet gives the loopback address with the same
            // rack and slot. Neither leaves EndPoint unset.
            if (packet != null)
            {
                endPoint = new IPDeviceEndPoint(packet.GetAddress());
            }
            if (module != null)
            {
                if (endPoint == null)
                {
                    endPoint = new IPDeviceEndPoint(ipAddress);
                }
                endPoint.Rack = module.GetRack();
                endPoint.Slot = module.GetSlot();
            }
            var device = new SimaticDevice();
            device.Name = station.GetName();
            if (endPoint != null)
            {
                device.EndPoint = endPoint;
            }
            // S7-400H maps to the same S7_400 device type as S7-400; any other station type leaves
            // Type at its default.
            if (station.GetDeviceType() == PlcDeviceType.Simatic_S7300)
            {
                device.Type = SimaticDeviceType.S7_300;
            }
            else if (station.GetDeviceType() == PlcDeviceType.Simatic_S7400)
            {
                device.Type = SimaticDeviceType.S7_400;
            }
            else if (station.GetDeviceType() == PlcDeviceType.Simatic_S7400H)
            {
                device.Type = SimaticDeviceType.S7_400;
            }
            var components = this.GetProgramEntries(station);
            if (components.Any())
            {
                // Builds values, types, blocks and objects directly into this device's
                // collections.
                this.CreateTypesAndObjects(device, typeLayout, components);
            }
            if (isPlc || device.Objects.Count > 0)
            {
                yield return device;
            }
        }
    }

    /// <summary>
    /// For each program component, footer symbol records become scalar values. Records whose type
    /// names parse as operands are grouped for later use as symbols. Data block and user-defined
    /// type callables are registered as blocks and turned into object types. The device's value and
    /// type collections are shared across components, so names already added by an earlier
    /// component are not added again.
    /// </summary>
    private void CreateTypesAndObjects(SimaticDevice device, PlcTypeLayout typeLayout, IEnumerable<IProjectComponents> components)
    {
        foreach (var component in components)
        {
            var records = component.GetFooter().GetRecords();
            var types = device.Types;
            var values = device.Values;
            // Scoped to one component: symbol records grouped by the operand their type name
            // parses to, then passed on as symbols for matching data sources.
            var customTypes = new Dictionary<PlcOperand, List<ItemRecord>>();

            foreach (var record in records)
            {
                var exportName = record.GetName();
                var exportIdentifier = record.GetAddress().GetText();
                // A record with a blank name falls back to its address text, so every value still
                // gets a name.
                if (string.IsNullOrWhiteSpace(exportName))
                {
                    exportName = exportIdentifier;
                }

                IPlcValue simanticObject = null;
                PlcTypeCode? typeCode;
                PlcOperandType? operandType;
                PlcOperand operand;
                // A type name is classified in three steps: first an elementary type code, then a
                // Timer/Counter operand type, then any parsable operand. Type codes with no case
                // in the switch leave the value null, and the record is skipped.
                if (PlcTypeNames.TryGetTypeCode(record.GetTypeName(), out typeCode))
                {
                    switch (typeCode)
                    {
                        case PlcTypeCode.Boolean:
                            simanticObject = new PlcBoolean(PlcBooleanType.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.Byte:
                            simanticObject = new PlcByte(PlcByteType.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.Char:
                            simanticObject = new PlcChar(PlcCharType.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.Date:
                            simanticObject = new PlcDate(PlcDateType.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.DateTime:
                            simanticObject = new PlcDateTime(PlcDateTimeType.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.Int32:
                            simanticObject = new PlcInt32(PlcInt32Type.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.Double:
                            simanticObject = new PlcDouble(PlcDoubleType.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.UInt32:
                            simanticObject = new PlcUInt32(PlcUInt32Type.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.Int16:
                            simanticObject = new PlcInt16(PlcInt16Type.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.Real:
                            simanticObject = new PlcReal(PlcRealType.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.S5Time:
                            simanticObject = new PlcS5Time(PlcS5TimeType.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.String:
                            // Strings from symbol records are always created with a length of 254
                            // characters.
                            simanticObject = new PlcString(PlcStringType.Of(exportIdentifier, exportName, 254));
                            break;
                        case PlcTypeCode.Time:
                            simanticObject = new PlcTime(PlcTimeType.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.TimeOfDay:
                            simanticObject = new PlcTimeOfDay(PlcTimeOfDayType.Of(exportIdentifier, exportName));
                            break;
                        case PlcTypeCode.UInt16:
                            simanticObject = new PlcUInt16(PlcUInt16Type.Of(exportIdentifier, exportName));
                            break;
                    }
                }
                else if (PlcTypeNames.TryGetOperandType(record.GetTypeName(), out operandType))
                {
                    if (operandType == PlcOperandType.Timer || operandType == PlcOperandType.Counter)
                    {
                        // The address text is converted to a PlcAddress, then rebuilt as a word
                        // address with the same operand and byte number. As a result, timers and
                        // counters are read as 16-bit unsigned values.
                        PlcAddress address = exportIdentifier;
                        address = new PlcWordAddress(address.Operand, address.ByteNumber);
                        simanticObject = new PlcUInt16(PlcUInt16Type.Of(address, exportName));
                    }
                }
                else if (PlcOperand.TryParse(record.GetTypeName(), out operand))
                {
                    // Groups records under their operand, so several records that name the same
                    // operand end up in one list.
                    if (!customTypes.TryGetValue(operand, out var customRecords))
                    {
                        customRecords = new List<ItemRecord>();
                        customTypes.Add(operand, customRecords);
                    }
                    customRecords.Add(record);
                }

                // Values are deduplicated by name: the first record with a given name wins. Its
                // description is copied onto both the value and its type.
                if (simanticObject != null && !values.Contains(simanticObject.Name))
                {
                    simanticObject.Description = record.GetDescription();
                    simanticObject.Type.Description = record.GetDescription();
                    values.Add(simanticObject);
                    types.Add(simanticObject.Type);
                }
            }

            // Gathers every callable from every block in the component; they are used both for
            // block registration and for building object types.
            var callables = (from block in component.GetItems()
                             from callable in block.GetCallables()
                             select callable).ToArray();

            var blocks = device.Blocks;
            foreach (var callable in callables)
            {
                PlcOperand operand = null;
                // Only data blocks and user-defined types are registered. Any other block type
                // leaves operand null and is skipped, as is an operand already in the device's
                // blocks.
                if (callable.GetBlockType() == BlockType.DataBlock)
                {
                    operand = PlcOperand.DataBlock(callable.GetNumber());
                }
                else if (callable.GetBlockType() == BlockType.UserDefinedType)
                {
                    operand = PlcOperand.UserDefinedType(callable.GetNumber());
                }
                if (operand != null && !blocks.Contains(operand))
                {
                    blocks.Add(new SimaticBlockInfo(device, operand));
                }
            }

            var objects = device.Objects;
            foreach (var objectType in this.CreateDynamicType(typeLayout, callables, customTypes))
            {
                // An object type whose name is already registered on the device is skipped.
                // Otherwise it is instantiated as a PlcObject entity that carries over the type's
                // description, and the type is registered alongside it.
                if (!types.Contains(objectType.Name))
                {
                    var objectEntity = (PlcObject)objectType.CreateEntity();
                    objectEntity.Description = objectType.Description;
                    objects.Add(objectEntity);
                    types.Add(objectType);
                }
            }
        }
    }

    /// <summary>
    /// Builds the object types for one parsed data source, recursing into nested structures and
    /// into referenced user-defined types. When operand is non-null and already in customTypes,
    /// that cached list is returned unchanged. Otherwise members are built in declaration order,
    /// and one type is created per identifier of the operand.
    /// </summary>
    private List<PlcObjectType> CreateDynamicType(PlcTypeLayout typeLayout, Dictionary<PlcOperand, List<PlcObjectType>> customTypes, OperandParser nameAndAddress, Dictionary<PlcOperand, OperandParser> customDataSources)
    {
        var operand = nameAndAddress.GetOperand();
        var objectTypes = new List<PlcObjectType>();
        if (operand == null || !customTypes.TryGetValue(operand, out objectTypes))
        {
            objectTypes = new List<PlcObjectType>();
            var members = new List<IPlcMemberInfo>();
            foreach (var varNameAndOperand in nameAndAddress.GetVariables())
            {
                IPlcMemberInfo memberInfo = null;
                // A plain element that maps to a member falls through to the shared add below. An
                // element for which CreateMemberInfo returns null is tested against the next
                // branches.
                if (varNameAndOperand is NamedOperand varElement && (memberInfo = this.CreateMemberInfo(varElement)) != null)
                {

                }
                else if (varNameAndOperand is PlcTypedValue varArray)
                {
                    // Arrays are flattened: the clone is a non-array element with the same name
                    // and type code, added once per index. For example, an Int16 array "v" of
                    // length 3 adds three Int16 members all named "v".
                    var clone = new NamedOperand(varArray.GetName(), varArray.GetTypeCode());
                    for (int i = 0; i < varArray.GetLength(); ++i)
                    {
                        memberInfo = this.CreateMemberInfo(clone);
                        if (memberInfo == null)
                        {
                            break;
                        }
                        members.Add(memberInfo);
                    }
                    // Skips the shared null check below, so an array whose element type is
                    // unsupported ends only the array, not the whole member list.
                    continue;
                }
                else if (varNameAndOperand is OperandReference varObject)
                {
                    var varOperand = varObject.GetOperand();
                    var varNameAndAddress = varObject.GetContainer();
                    // A reference without an operand is an inline structure. Its container is
                    // built recursively as an anonymous type, and the first resulting type becomes
                    // this member's type.
                    if (varOperand == null)
                    {
                        memberInfo = new PlcObjectInfo(varNameAndOperand.GetName(), this.CreateDynamicType(typeLayout, customTypes, varNameAndAddress, customDataSources).First());
                    }
                    else if (varOperand.Type == PlcOperandType.UserDefinedType)
                    {
                        // A user-defined type is resolved from already built types first, and only
                        // then by building it from its registered data source.
                        if (customTypes.TryGetValue(varOperand, out var customObjects))
                        {
                            memberInfo = new PlcObjectInfo(varNameAndOperand.GetName(), customObjects.First());
                        }
                        else if (customDataSources.TryGetValue(varOperand, out varNameAndAddress))
                        {
                            var referencedTypes = this.CreateDynamicType(typeLayout, customTypes, varNameAndAddress, customDataSources);
                            if (referencedTypes != null)
                            {
                                memberInfo = new PlcObjectInfo(varNameAndOperand.GetName(), referencedTypes.First());
                            }
                        }
                    }
                }

                // The first member that cannot be resolved ends member collection; the type is
                // built from the members gathered so far. For example, members a (Int16), b
                // (unsupported) and c (Real) yield a type containing only a.
                if (memberInfo == null)
                {
                    break;
                }
                members.Add(memberInfo);
            }

            // A source without an operand yields a single anonymous type built only from the
            // layout and the members.
            if (operand == null)
            {
                objectTypes = new List<PlcObjectType>()
                {
                    PlcObjectType.Of(typeLayout, members)
                };
            }
            else
            {
                var identifiers = nameAndAddress.GetIdentifiers();
                if (identifiers == null)
                {
                    // Without identifiers, one type is created and named by the operand's text.
                    var dynamicType = PlcObjectType.Of(
                        operand,
                        operand.ToString(),
                        typeLayout,
                        members);
                    objectTypes.Add(dynamicType);
                }
                else
                {
                    // With identifiers, each one yields its own type under its own name and
                    // description, all sharing the same member list. Two identifiers on one
                    // operand therefore give two types with identical members.
                    foreach (var identifier in identifiers)
                    {
                        var dynamicType = PlcObjectType.Of(
                            operand,
                            identifier.GetName(),
                            typeLayout,
                            members);
                        dynamicType.Description = identifier.GetDescription();
                        objectTypes.Add(dynamicType);
                    }
                }
            }
        }
        return objectTypes;
    }

    /// <summary>
    /// Collects one data source per data block or user-defined type, then yields the object types
    /// built from each source. customTypes starts empty here and is shared across all recursive
    /// calls for this component. Because this is an iterator, the work runs only when the caller
    /// enumerates it.
    /// </summary>
    private IEnumerable<PlcObjectType> CreateDynamicType(PlcTypeLayout typeLayout, IEnumerable<CallableBlock> callables, Dictionary<PlcOperand, List<ItemRecord>> customRecords)
    {
        var customTypes = new Dictionary<PlcOperand, List<PlcObjectType>>();
        var customDataSources = new Dictionary<PlcOperand, OperandParser>();
        // Fixed symbol names inside blocks are decoded with the encoding from the settings store,
        // which is why LoadCore loads settings first.
        var encoding = this._SettingsStore.GetFileFormat().Encoding;

        foreach (var callable in callables)
        {
            PlcOperand operand = null;
            if (callable.GetBlockType() == BlockType.DataBlock)
            {
                operand = PlcOperand.DataBlock(callable.GetNumber());
            }
            else if (callable.GetBlockType() == BlockType.UserDefinedType)
            {
                operand = PlcOperand.UserDefinedType(callable.GetNumber());
            }
            else
            {
                continue;
            }

            foreach (var blockInfo in callable.GetInfos())
            {
                var typeCode = blockInfo.GetTypeCode();
                var owner = blockInfo.GetOwner();
                // Only block infos with an Int32/Pointer or a Boolean/Timer type-and-owner pair
                // contribute a data source; every other info is ignored.
                if ((typeCode == PlcTypeCode.Int32 && owner == ProjectOwner.Pointer)
                    || (typeCode == PlcTypeCode.Boolean && owner == ProjectOwner.Timer))
                {
                    var varName = blockInfo.GetOperandFixedSymbol(encoding);
                    var dataSource = OperandParser.Create(operand, varName);
                    if (dataSource != null)
                    {
                        // Symbols stay null when no footer record named this operand; that null is
                        // passed to AddSymbols.
                        List<ItemRecord> symbols = null;
                        if (customRecords.ContainsKey(operand))
                        {
                            symbols = customRecords[operand];
                        }

                        dataSource.AddSymbols(symbols);

                        // Only the first data source per operand is kept. A later info for the
                        // same operand still builds a parser and receives symbols, but that parser
                        // is discarded.
                        if (!customDataSources.ContainsKey(operand))
                        {
                            customDataSources.Add(operand, dataSource);
                        }
                    }
                }
            }
        }

        foreach (var customDataSource in customDataSources.Values)
        {
            foreach (var objectType in this.CreateDynamicType(typeLayout, customTypes, customDataSource, customDataSources))
            {
                yield return objectType;
            }
        }
    }

    /// <summary>
    /// Maps one element to a member description by its type code. Boolean, Byte, Char, Int16,
    /// Int32, UInt16, UInt32, Real and Double have array forms sized by the element's length. Date,
    /// DateTime, S5Time, Time, TimeOfDay and String have none, so arrays of these return null. Any
    /// other type code also returns null, and callers treat null as "cannot represent".
    /// </summary>
    private IPlcMemberInfo CreateMemberInfo(NamedOperand varElement)
    {
        var varName = varElement.GetName();
        var varType = varElement.GetTypeCode();
        var varIsArrayType = varElement as PlcTypedValue;
        var varIsArray = varIsArrayType != null;

        if (varType == PlcTypeCode.Boolean)
        {
            if (varIsArray)
            {
                return new PlcBooleanArrayInfo(varName, varIsArrayType.GetLength());
            }
            else
            {
                return new PlcBooleanInfo(varName);
            }
        }
        else if (varType == PlcTypeCode.Byte)
        {
            if (varIsArray)
            {
                return new PlcByteArrayInfo(varName, varIsArrayType.GetLength());
            }
            else
            {
                return new PlcByteInfo(varName);
            }
        }
        else if (varType == PlcTypeCode.Char)
        {
            if (varIsArray)
            {
                return new PlcCharArrayInfo(varName, varIsArrayType.GetLength());
            }
            else
            {
                return new PlcCharInfo(varName);
            }
        }
        else if (varType == PlcTypeCode.Int16)
        {
            if (varIsArray)
            {
                return new PlcInt16ArrayInfo(varName, varIsArrayType.GetLength());
            }
            else
            {
                return new PlcInt16Info(varName);
            }
        }
        else if (varType == PlcTypeCode.Int32)
        {
            if (varIsArray)
            {
                return new PlcInt32ArrayInfo(varName, varIsArrayType.GetLength());
            }
            else
            {
                return new PlcInt32Info(varName);
            }
        }
        else if (varType == PlcTypeCode.UInt16)
        {
            if (varIsArray)
            {
                return new PlcUInt16ArrayInfo(varName, varIsArrayType.GetLength());
            }
            else
            {
                return new PlcUInt16Info(varName);
            }
        }
        else if (varType == PlcTypeCode.UInt32)
        {
            if (varIsArray)
            {
                return new PlcUInt32ArrayInfo(varName, varIsArrayType.GetLength());
            }
            else
            {
                return new PlcUInt32Info(varName);
            }
        }
        else if (varType == PlcTypeCode.Real)
        {
            if (varIsArray)
            {
                return new PlcRealArrayInfo(varName, varIsArrayType.GetLength());
            }
            else
            {
                return new PlcRealInfo(varName);
            }
        }
        else if (varType == PlcTypeCode.Double)
        {
            if (varIsArray)
            {
                return new PlcDoubleArrayInfo(varName, varIsArrayType.GetLength());
            }
            else
            {
                return new PlcDoubleInfo(varName);
            }
        }
        else
        {
            if (varIsArray)
            {
                return null;
            }
            else if (varType == PlcTypeCode.Date)
            {
                return new PlcDateInfo(varName);
            }
            else if (varType == PlcTypeCode.DateTime)
            {
                return new PlcDateTimeInfo(varName);
            }
            else if (varType == PlcTypeCode.S5Time)
            {
                return new PlcS5TimeInfo(varName);
            }
            else if (varType == PlcTypeCode.Time)
            {
                return new PlcTimeInfo(varName);
            }
            else if (varType == PlcTypeCode.TimeOfDay)
            {
                return new PlcTimeOfDayInfo(varName);
            }
            else if (varType == PlcTypeCode.String)
            {
                // A string's length comes from its declared character count when available;
                // otherwise it is 254, the same length used for strings from symbol records.
                if (varElement is IndexedTypeRef stringElement)
                {
                    return new PlcStringInfo(varName, stringElement.GetCharCount());
                }
                else
                {
                    return new PlcStringInfo(varName, 254);
                }

            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Yields the blocks of one program: references whose source id matches are filtered to block
    /// references, and their target ids are matched against the block store. Output follows block
    /// store order, and a block is yielded once per matching reference. For example, target ids {5,
    /// 5, 9} against stored blocks 9 and 5 yield 9, 5, 5.
    /// </summary>
    private IEnumerable<ProgramDataBlock> GetProgramBlocks(int sourceId)
    {
        var references = this._SymbolStore.GetReferences().Where(item => item.GetSourceId() == sourceId).ToArray();
        // A program with no references yields nothing, without reading the block store.
        if (!SimaticTools.HasAny(references))
        {
            yield break;
        }

        var blockIds = references.Where(item => item.IsBlock()).Select(item => item.GetTargetId());
        foreach (var block in this._BlockStore.GetBlocks())
        {
            foreach (var blockId in blockIds)
            {
                if (block.GetId() == blockId)
                {
                    yield return block;
                }
            }
        }
    }

    /// <summary>
    /// Walks a station and all its descendants depth-first, yielding each node's own program before
    /// its children's. Only programs of type PlcProgramNode are returned; nodes holding any other
    /// program kind contribute only through their children.
    /// </summary>
    private IEnumerable<IProjectComponents> GetProgramEntries(SymbolicBlock station)
    {
        var program = station.GetProgram() as PlcProgramNode;
        if (program != null)
        {
            yield return program;
        }

        foreach (var child in station.GetChildren())
        {
            foreach (var entry in this.GetProgramEntries(child))
            {
                yield return entry;
            }
        }
    }
}
