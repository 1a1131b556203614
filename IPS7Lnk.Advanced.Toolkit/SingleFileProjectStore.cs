using System;
using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class SingleFileProjectStore : ProjectStoreDirectoryBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private NullEntry entry;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ProjectFieldTableFile fieldTable;

    public SingleFileProjectStore(ProjectArchiveStore archive, string name, PlcProjectFormat format, NullEntry entry) : base(archive, name, format)
    {
        Guard.NotNull(entry, ResourceStrings.GetString(-1055694733), false);

        this.entry = entry;
        fieldTable = new ProjectFieldTableFile(this, format);
    }

    protected override PlcProjectStoreFile GetStoreFile(string name)
    {
        if (name.Equals(fieldTable.Name, StringComparison.OrdinalIgnoreCase))
        {
            return fieldTable;
        }
        return base.GetStoreFile(name);
    }

    protected override void LoadCore()
    {
        BlockCollection blocks = entry.GetBlocks();

        blocks.Clear();
        base.LoadCore();
        foreach (ItemRecord item in fieldTable.GetItems())
        {
            blocks.Add(item);
        }
    }
}
