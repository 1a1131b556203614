// The programs of a station (an S7 program, SiemensBlock, or a PLC program, PlcProgramNode): the program record, its
// block folders and its symbol table.
internal sealed partial class SiemensBlock
{
    public ProgramDataBlock[] GetItems() => dataBlocks ?? System.Array.Empty<ProgramDataBlock>();

    public NamedValueBase GetHeader() => owner;

    public NullEntry GetFooter() => nullEntry ?? NullEntry.Empty;

    public void SetBlocks(ProgramDataBlock[] blocks)
    {
        dataBlocks = blocks;
    }

    public void SetEntry(NullEntry entry)
    {
        nullEntry = entry;
    }
}

internal sealed partial class PlcProgramNode
{
    public ProgramDataBlock[] GetItems() => blocks ?? System.Array.Empty<ProgramDataBlock>();

    public NamedValueBase GetHeader() => source;

    public NullEntry GetFooter() => symbol ?? NullEntry.Empty;

    public void SetBlocks(ProgramDataBlock[] value)
    {
        blocks = value;
    }

    public void SetEntry(NullEntry entry)
    {
        symbol = entry;
    }
}
