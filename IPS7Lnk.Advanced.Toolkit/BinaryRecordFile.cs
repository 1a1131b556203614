using System.Collections.Generic;
using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class BinaryRecordFile : SiemensStoreFileBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static readonly string FileName = ResourceStrings.GetString(-1055694080);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<NamedRecordBase> tags;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TagReadOnlyList tagsReadOnly;

    public BinaryRecordFile(ProjectStoreFolder folder, PlcProjectFormat format) : base(folder, ResourceStrings.GetString(-1055694027), format)
    {
        tags = new List<NamedRecordBase>();
        tagsReadOnly = new TagReadOnlyList(tags);
    }

    /// <summary>
    /// Reloading starts from an empty list, so when TryRead finds nothing the file holds no tags.
    /// The reader is closed even if ReadRecords throws.
    /// </summary>
    protected override void LoadCore()
    {
        tags.Clear();
        if (TryRead(out var reader))
        {
            try
            {
                ReadRecords(reader);
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
