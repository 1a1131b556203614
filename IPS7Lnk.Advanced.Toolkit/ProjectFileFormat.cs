using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed class ProjectFileFormat : PlcProjectFileFormat
{
    /// <summary>
    /// FormatType is set by the static initializer before the first instance exists. Text is
    /// encoded as UTF-8.
    /// </summary>
    public ProjectFileFormat() : base(FormatType)
    {
        Encoding = System.Text.Encoding.UTF8;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly IPlcProjectFileFormatType FormatType = PlcProjectFileFormatType.Of<ProjectFileFormat>(ResourceStrings.GetString(-1055691710), ArchiveProjectStore.DefaultFileName);
}
