/*
 * Describes Excel workbook export parts built on NPOI's HSSF (.xls) model. ScpSource and
 * SftpSource hold the connection strings for an SSH client holder. ExcelFileBase is the abstract
 * IWorkbookStorage that creates, opens, loads and saves HSSFWorkbook instances. CellEntity carries
 * a template cell, its style, merged region and original position, while MergedRegion wraps a
 * CellRangeAddress. ExcelExporter pairs a storage with a template node query and a fresh
 * ExportState.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Codabix;
using Codabix.EntityModel;
using Lorvirix;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Renci.SshNet;

#pragma warning disable CS9098

#region Excel.Modules/ScpSource.cs
internal sealed partial class ScpSource
    : SshClientHolder<ScpClient>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly String Directory;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly String Name;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly String Data;
    /// <summary>
    /// Stores the three arguments unchanged; the fields are readonly, so a source's connection
    /// strings stay fixed for its lifetime.
    /// </summary>
    public ScpSource(String address, String username, String data)
    {
        Directory = address;
        Name = username;
        Data = data;
    }
}
#endregion
#region Excel.Modules/ExcelFileBase.cs
internal abstract partial class ExcelFileBase
    : IWorkbookStorage
{
    /// <summary>
    /// Starts null and is replaced by an empty MemoryStream as the last step of the constructor.
    /// </summary>
    private MemoryStream? StreamField = null;
    private String? NameField;
    private String? WorksheetField;
    private String? UsernameField = null;
    public abstract bool Create(String? worksheetSource = null);
    public abstract long Remove();
    public abstract void Open(String? path = null);
    public abstract void Save(String source, String? worksheetSource = null);
    public abstract HSSFWorkbook LoadWorkbook(String? worksheetSource = null);
    public abstract void Save(HSSFWorkbook workbook, Boolean removeFirstNComments = false, String? worksheetSource = null);
    /// <summary>
    /// Save(source) dispatches to the derived override, which runs before the derived constructor
    /// body. Derived field initializers such as ScpExcelWriter._lock are already set, but fields
    /// assigned in the derived constructor body, such as ScpExcelWriter.Source, are not yet set.
    /// </summary>
    protected ExcelFileBase(String source, String directory, String password)
    {
        Save(source);
        Password(password);
        Directory(directory);
        StreamField = new();
    }
}
#endregion
#region Excel.Modules/CellEntity.cs
/// <summary>
/// Represents the entity of an excel cell.
/// </summary>
[CodabixEntity]
[CodabixEntityOperationAccess(Include = (CodabixNodeOperationAccess)44)]
[CodabixEntityWriteAccess(Include = (CodabixNodePropertyAccess)17179869183, Exclude = (CodabixNodePropertyAccess)805307392)]
internal sealed partial class CellEntity
    : CellCollection
{
    /// <summary>
    /// The excel cell of the template.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICell TemplateExcelCellField;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private HSSFCellStyle CellStyleField;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MergedRegion MergedRegionInCellField;
    /// <summary>
    /// Both position fields start at -1, below any zero-based NPOI row or column index, until a
    /// position is assigned.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Int32 OriginalRowField = (-1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Int32 OriginalColumnField = (-1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Regex PlaceholderRegex = new(".+", RegexOptions.Compiled);
    public CellEntity(Guid guid)
        : base(guid)
    {
    }
    /// <summary>
    /// The getter is nullable, and the setter stores null through the null-forgiving operator, so
    /// callers must check for null after reading.
    /// </summary>
    public HSSFCellStyle? CellStyle
    {
        get => this.CellStyleField;
        set => this.CellStyleField = value!;
    }
    public ICell TemplateExcelCell
    {
        get => this.TemplateExcelCellField;
        set => this.TemplateExcelCellField = value!;
    }
    public Int32 OriginalRow
    {
        get => this.OriginalRowField;
        set => this.OriginalRowField = value;
    }
    public Int32 OriginalColumn
    {
        get => this.OriginalColumnField;
        set => this.OriginalColumnField = value;
    }
    public MergedRegion MergedRegionInCell
    {
        get => this.MergedRegionInCellField;
        set => this.MergedRegionInCellField = value!;
    }
    /// <summary>
    /// A bound entity takes its type from the node's type, path type and value type; an unbound one
    /// falls back to the base type.
    /// </summary>
    protected override CodabixEntityType EntityType
    {
        get
        {
            var binding = this.Binding;
            if (binding.IsBound)
            {
                var node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }
            return base.EntityType;
        }
    }
}
#endregion
#region Excel.Modules/MergedRegion.cs
/// <summary>
/// Represents an excel cell region.
/// </summary>
/// <param name="region">
/// the <see cref="CellRangeAddress"/> (region) representing the start and end cells(rows/columns) of the region.
/// </param>
internal sealed class MergedRegion
{
    /// <summary>
    /// A public, mutable field, so holders of the same MergedRegion see any reassignment.
    /// </summary>
    public CellRangeAddress Range;
    public MergedRegion(CellRangeAddress region)
    {
        Range = region;
    }
}
#endregion
#region Excel.Modules/SftpSource.cs
internal sealed partial class SftpSource
    : SshClientHolder<SftpClient>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly String AddressField;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly String NameField;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly String DataField;
    /// <summary>
    /// Fields are readonly and assigned once, in the same order as the parameters.
    /// </summary>
    public SftpSource(String address, String username, String data)
    {
        AddressField = address;
        NameField = username;
        DataField = data;
    }
}
#endregion
#region Excel.Modules/ExcelExporter.cs
internal sealed partial class ExcelExporter
{
    private readonly IWorkbookStorage Storage;
    private readonly CodabixNodeQueryExpression TemplateFileSource;
    private readonly ExportState State;
    private StringList? ListVariablePathCounts;
    private HSSFWorkbook? WorkbooksToSaveCache;
    private HSSFWorkbook? WorkbookFromCache;
    /// <summary>
    /// Each exporter gets its own new ExportState, while both workbook caches and
    /// ListVariablePathCounts start null.
    /// </summary>
    public ExcelExporter(
        IWorkbookStorage storage,
        CodabixNodeQueryExpression templateFileSource)
    {
        Lorvirix.Guard.DenyNull(storage, nameof(storage), false);
        Lorvirix.Guard.DenyNull(templateFileSource, nameof(templateFileSource), false);
        Storage = storage;
        TemplateFileSource = templateFileSource;
        State = new();
    }
}
#endregion
