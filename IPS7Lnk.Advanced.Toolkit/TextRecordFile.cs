using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class TextRecordFile : SiemensStoreFileBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static readonly string FileName = ResourceStrings.GetString(-1055694164);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string header;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string text;

    public TextRecordFile(Step7ProjectStore store, string name, PlcProjectFormat format) : base(store, name, format)
    {
    }

    protected override void LoadCore()
    {
        if (TryRead(out var reader))
        {
            try
            {
                ReadText(reader);
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
