using System;
using System.Diagnostics;
using System.Linq;
using IPS7Lnk.Advanced.ProjectModel;

internal abstract partial class ProjectStoreBase : ProjectStoreDirectoryBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ProjectTableFile symbols;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ProgramDataBlock dataBlock;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private BlockTableStore signatures;

    protected ProjectStoreBase(StoreDirectoryBase directory, string name, PlcProjectFormat format, ProgramDataBlock dataBlock) : base(directory, name, format)
    {
        Guard.NotNull(dataBlock, ResourceStrings.GetString(-1055693370), false);

        this.dataBlock = dataBlock;
        symbols = new ProjectTableFile(this, format);
        signatures = new BlockTableStore(this, format);
    }

    protected override PlcProjectStoreFile GetStoreFile(string name)
    {
        if (name.Equals(symbols.Name, StringComparison.OrdinalIgnoreCase))
        {
            return symbols;
        }
        if (name.Equals(signatures.Name, StringComparison.OrdinalIgnoreCase))
        {
            return signatures;
        }
        return base.GetStoreFile(name);
    }

    protected override void LoadCore()
    {
        var memorys = dataBlock.GetItems();

        memorys.Clear();
        base.LoadCore();
        foreach (var signatureGroup in signatures.GetBlockInfos().GroupBy(item => item.TypeCode))
        {
            var memory = symbols.GetBlocks().FirstOrDefault(item => item.TypeCode == signatureGroup.Key);

            if (memory != null)
            {
                foreach (var signature in signatureGroup)
                {
                    memory.GetMembers().Add(signature);
                }
            }
        }
        foreach (var block in GetSymbolFile().GetBlocks())
        {
            memorys.Add(block);
        }
    }
}
