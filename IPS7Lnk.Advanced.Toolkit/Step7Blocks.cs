using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IPS7Lnk.Advanced;

// The members of the STEP 7 project's objects (stations and modules, programs, block folders, blocks, symbol tables)
// that the project store and its directories call.
internal abstract partial class AbstractBlock
{
    public int GetId() => number;

    public int GetNumber() => number;

    // the kind of object (any CPU module is a Cpu)
    public PlcDeviceType GetDeviceType()
    {
        return deviceType.ToString().StartsWith("CPU_", StringComparison.Ordinal) ? PlcDeviceType.Cpu : deviceType;
    }

    public string GetTypeName() => GetType().Name;
}

// a station, rack or module of the hardware configuration
internal sealed partial class SymbolicBlock
{
    public string GetName() => name;

    public int GetSize() => size;

    public int GetOffset() => offset;

    public int GetLength() => length;

    // the object this one belongs to (its number and kind)
    public int GetParentNumber() => number;

    public PlcDeviceType GetParentType() => subType;

    public SymbolicBlock GetParent() => parent;

    public void SetOwnerNoEvent(SymbolicBlock owner)
    {
        parent = owner;
    }

    public OwnedItemCollection GetChildren() => ownedItems;

    // the modules of the station: its children and theirs
    public IEnumerable<SymbolicBlock> GetModules()
    {
        foreach (SymbolicBlock child in ownedItems)
        {
            yield return child;
            foreach (SymbolicBlock module in child.GetModules())
            {
                yield return module;
            }
        }
    }

    // a module's slot is its number in the rack, the rack the number of the rack object it sits in
    public int GetRack() => parent?.offset ?? 0;

    public int GetSlot() => offset;

    public TableEntryCollection GetRecords() => tableEntries;

    public NamedValueCollection GetPrograms() => entries;

    public TagCollection GetItems() => tags;

    public LogEntryCollection GetAttributes() => items;

    public IProjectComponents GetProgram() => components;

    public void SetProgram(IProjectComponents program)
    {
        components = program;
    }
}

// a block folder of a program (the blocks of one program)
internal sealed partial class ProgramDataBlock
{
    public string GetName() => name;

    public int GetParentId() => parentId;

    public PlcItemCollection GetItems() => items;

    public IEnumerable<CallableBlock> GetCallables() => items;
}

// a block of a block folder with its parts (ProgramBlockInfo: code, interface, ...)
internal sealed partial class CallableBlock
{
    public BlockType GetBlockType() => blockType;

    public int GetAttributes() => attributes;

    public int GetSize() => modules.Sum(module => module.GetSize());

    public ModuleInfoCollection GetMembers() => modules;

    public IEnumerable<ProgramBlockInfo> GetInfos() => modules;

    public int TypeCode => GetNumber();
}

internal sealed partial class ProgramBlockInfo
{
    // the parts of a block are grouped by the block's number
    public int TypeCode => number;

    public int GetId() => id;

    public int GetBlockNumber() => number;

    public BlockType GetBlockType() => blockType;

    public string GetName() => name;

    public ProjectOwner GetOwner() => owner;

    public int GetSize() => (rawData?.Length ?? 0) + (interfaceData?.Length ?? 0) + (localData?.Length ?? 0);

    // the kind of part: the declaration part of a data block is a pointer-sized record, its initial values a timer
    public PlcTypeCode GetTypeCode()
    {
        return owner switch
        {
            ProjectOwner.Pointer => PlcTypeCode.Int32,
            ProjectOwner.Timer => PlcTypeCode.Boolean,
            _ => PlcTypeCode.Unknown,
        };
    }

    // the declaration text of the part (its interface data in the project's encoding)
    public string GetOperandFixedSymbol(Encoding encoding)
    {
        byte[] data = interfaceData != null && interfaceData.Length > 0 ? interfaceData : rawData;
        return data == null ? string.Empty : encoding.GetString(data).TrimEnd('\0');
    }
}

// a symbol table: its number, name and directory and the program it belongs to
internal sealed partial class NullEntry
{
    public int GetId() => index;

    public string GetName() => name;

    public string GetText() => text;

    public void SetValue(int programId)
    {
        index = programId;
    }

    public BlockCollection GetBlocks() => blocks;

    public BlockCollection GetRecords() => blocks;

    private string GetDetails() => blocks.Count == 0 ? string.Empty : string.Format(" ({0})", blocks.Count);
}

// a row of an index table (a symbol table's number and the program it belongs to)
internal sealed partial class IndexPair
{
    public int GetKey() => first;

    public int GetValue() => second;
}

// a relation of two objects of the hardware configuration (a station and its program, module or network)
internal sealed partial class FormattedRecord
{
    public int GetId() => targetNumber;

    public PlcDeviceType GetDeviceType() => targetType;

    public int GetSourceNumber() => sourceNumber;

    public PlcDeviceType GetSourceType() => sourceType;

    public ItemState GetState() => direction;

    public void SetState(ItemState state)
    {
        direction = state;
    }
}

internal sealed partial class VersionNumbers
{
    public int GetMajor() => major;

    public int GetMinor() => minor;

    public int GetRevision() => revision;
}

internal abstract partial class NamedRecordBase
{
    public PlcDeviceType GetDeviceType() => (PlcDeviceType)GetKind();
}

// the network address of a station's interface
internal sealed partial class DiscoveryPacket
{
    public IPS7Lnk.Advanced.IPDeviceEndPoint GetEndPoint() => new IPS7Lnk.Advanced.IPDeviceEndPoint(address);

    public System.Net.IPAddress GetAddress() => address;

    public StationInfo GetStation() => station;
}

// a symbol's operand text (its address as the symbol table writes it)
internal sealed class SymbolOperand
{
    private readonly string text;

    public SymbolOperand(string text)
    {
        this.text = text ?? string.Empty;
    }

    public string GetText() => text;

    public override string ToString() => text;
}

// a relation of a program to one of its block folders (or to another object)
internal sealed class ProgramReference
{
    private readonly int sourceId;
    private readonly int targetId;
    private readonly bool isBlock;

    public ProgramReference(int sourceId, int targetId, bool isBlock)
    {
        this.sourceId = sourceId;
        this.targetId = targetId;
        this.isBlock = isBlock;
    }

    public int GetSourceId() => sourceId;

    public int GetTargetId() => targetId;

    public bool IsBlock() => isBlock;
}

internal static class SimaticTools
{
    public static bool HasAny<T>(IEnumerable<T> items) => items != null && items.Any();
}
