using System.Collections.Generic;
using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;

internal abstract partial class ListedRecordFile : SiemensStoreFileBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static readonly string TypeName = ResourceStrings.GetString(-1055691905);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<NamedValueBase> tags;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ReadOnlyEntryCollection tagsReadOnly;

    protected abstract IEnumerable<NamedValueBase> LoadItems();

    protected ListedRecordFile(ProjectFiles files, string name, PlcProjectFormat format) : base(files, name, format)
    {
        tags = new List<NamedValueBase>();
        tagsReadOnly = new ReadOnlyEntryCollection(tags);
    }

    protected override void LoadCore()
    {
        tags.Clear();
        tags.AddRange(LoadItems());
    }
}
