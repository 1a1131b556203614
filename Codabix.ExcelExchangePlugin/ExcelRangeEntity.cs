/*
 * Represents one cell range of an exchange sheet. Its persisted properties are the area text, the
 * value kind, the offsets and the read and write indexes. BrowseCells turns an area such as
 * "B2:D3" into child Cell nodes under Cells: it reuses the nodes that already exist, creates the
 * missing ones in one transaction and then orders the full list. The entity type follows the bound
 * node's type, path type and value type whenever the entity is bound.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.NodeConfiguration;

/// <summary>
/// Cell range of a sheet in the exchange
/// </summary>
[CodabixEntity]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.Rearrange)]
[CodabixEntityWriteAccess(
    Include = CodabixNodePropertyAccess.FullControl & ~CodabixNodePropertyAccess.Persist,
    Exclude = CodabixNodePropertyAccess.Persist | CodabixNodePropertyAccess.ValueType)]
[CodabixEntityResources(typeof(Resources), Name = "Region")]
internal sealed partial class ExcelRangeEntity : CodabixEntityObject {
    private string lastArea = string.Empty;

    public ExcelRangeEntity(Guid id) : base(id) { }

    /// <summary>
    /// Cells of the range
    /// </summary>
    [CodabixEntity(Order = 10)]
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Delete)]
    public CellCollection Cells {
        get { return GetValue<CellCollection>("Cells", null); }
        set { SetValue("Cells", value); }
    }

    /// <summary>
    /// Area
    /// </summary>
    [CodabixEntity(Order = 20, DefaultValue = "")]
    public string Area {
        get { return GetValue("Area", string.Empty); }
        set { SetValue("Area", value); }
    }

    /// <summary>
    /// Type
    /// </summary>
    [CodabixEntity(Order = 30, DefaultValue = ValueKind.Read)]
    public ValueKind Type {
        get { return GetValue("Type", default(ValueKind)); }
        set { SetValue("Type", value); }
    }

    /// <summary>
    /// Row offset
    /// </summary>
    [CodabixEntity(Order = 40, DefaultValue = 1)]
    public int RowOffset {
        get { return GetValue("RowOffset", 0); }
        set { SetValue("RowOffset", value); }
    }

    /// <summary>
    /// Column offset
    /// </summary>
    [CodabixEntity(Order = 50, DefaultValue = 0)]
    public int ColumnOffset {
        get { return GetValue("ColumnOffset", 0); }
        set { SetValue("ColumnOffset", value); }
    }

    /// <summary>
    /// Read index
    /// </summary>
    [CodabixEntity(Order = 60, DefaultValue = -1)]
    public int ReadIndex {
        get { return GetValue("ReadIndex", 0); }
        set { SetValue("ReadIndex", value); }
    }

    /// <summary>
    /// Write index
    /// </summary>
    [CodabixEntity(Order = 70, DefaultValue = -1)]
    public int WriteIndex {
        get { return GetValue("WriteIndex", 0); }
        set { SetValue("WriteIndex", value); }
    }

    /// <summary>
    /// An unbound entity falls back to the base type. A bound one gets a type matching its node, so
    /// the editor reflects the node's actual value type.
    /// </summary>
    protected override CodabixEntityType EntityType {
        get {
            var binding = Binding;
            if (binding.IsBound)
            {
                var node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }
            return base.EntityType;
        }
    }

    /// <summary>
    /// Operator action: expands Area into cell nodes and logs when done. Errors about a bad area
    /// are logged but not thrown.
    /// </summary>
    [CodabixEntity(DisplayName = "Browse Cells")]
    public async Task BrowseCells() {
        await WriteCells();
        CodabixRuntimeLog.LogInfo("[Info] Browse cells finished");
    }

    private async Task WriteCells() {
        var nodes = new List<ICodabixNode>();
        // The write lock is held for the parsing, the creation and the ordering. Load() refreshes
        // the properties so that the current Area is used.
        using (var locked = await Binding.Service!.LockWriteAsync()) {
            Load();
            var area = Area;
            if (string.IsNullOrWhiteSpace(area)) {
                CodabixRuntimeLog.LogError($"[Error] Area not set|'{area}'. (This error can safely be ignored if different letter are intended to be used etc.)");
                return;
            }
            // One part means a single cell, with the same start and end. Two parts give start and
            // end. More parts (e.g. "A1:B2:C3") log an error and stop.
            var areaParts = area.Trim().Split(':');
            var start = "A1";
            var end = string.Empty;
            var columnStart = 0l;
            var columnEnd = 0l;
            var rowStart = 0l;
            var rowEnd = 0l;
            var column = 0l;
            var row = 0l;
            if (areaParts.Length == 2) {
                start = areaParts[0];
                end = areaParts[1];
            } else if (areaParts.Length == 1) {
                start = areaParts[0];
                end = areaParts[0];
            } else {
                CodabixRuntimeLog.LogError($"[Error] Area not set|'{Area}'. (This error can safely be ignored if different letter are intended to be used etc.)");
                return;
            }
            // Takes the first run of letters as the column. With "B2:D3", the start letters are
            // "B" and the end letters are "D".
            var columnStartLetter = Regex.Match(start, @"[A-Za-z]+").Value.Trim();
            var columnEndLetter = Regex.Match(end, @"[A-Za-z]+").Value.Trim();
            columnStart = column = ExcelConverter.GetColumnIndex(columnStartLetter);
            columnEnd = ExcelConverter.GetColumnIndex(columnEndLetter);
            // The row number is the text left after removing the letters: "B2" gives "2". A
            // leftover that is not numeric, e.g. "$$2", makes Convert.ToInt32 throw.
            var rowStartNr = columnStartLetter.Length == 0 ? start : start.Replace(columnStartLetter, string.Empty);
            var rowEndNr = columnEndLetter.Length == 0 ? end : end.Replace(columnEndLetter, string.Empty);
            // A reference without digits, such as "B:D", uses row 1 for both start and end.
            if (string.IsNullOrWhiteSpace(rowStartNr)) {
                rowStart = row = 1;
            } else {
                rowStart = row = Convert.ToInt32(rowStartNr);
            }
            if (string.IsNullOrWhiteSpace(rowEndNr)) {
                rowEnd = 1;
            } else {
                rowEnd = Convert.ToInt32(rowEndNr);
            }
            bool done = false;
            // Every cell is created inside a single transaction, which is committed only after the
            // whole area has been walked.
            using (var t = locked.BeginTransaction()) {
                var baseNode = Cells.Binding.Node;
                // Identifiers are rebuilt from the index with GetColumnLetter(column + 1) plus the
                // row number.
                var identifier = string.Concat(ExcelConverter.GetColumnLetter(columnStart + 1), rowStart.ToString());
                do {

                    if (baseNode != null) {
                        // An existing cell is searched for recursively by its identifier under
                        // Cells, so it is reused instead of duplicated. New cells are
                        // String-valued Cell nodes whose name and path are both the identifier.
                        var existing = baseNode.FindNode((CodabixNodeQueryIdentifier)identifier, CodabixFindNodeOptions.Recursive);
                        if (existing == null) {
                            nodes.Add(locked.CreateNode(new CodabixNodeStructure {
                                Name = identifier,
                                ParentIdentifier = (CodabixNodeQueryIdentifier)baseNode.Identifier,
                                Type = CodabixNodeType.Cell,
                                Path = identifier,
                                ValueType = CodabixTypes.String
                            }));
                            CodabixRuntimeLog.LogInfo($"[Info] Created cell '{identifier}'");
                        } else if (existing != null) {
                            nodes.Add(existing);
                        }
                    } else {
                        // Without a base node nothing is created, but the walk continues, so this
                        // error is logged once per cell of the area.
                        CodabixRuntimeLog.LogError($"[Error] No base node");
                    }
                    // The walk is row by row: columns advance first, then the column resets and
                    // the row increments. "B2:D3" visits B2, C2, D2, B3, C3, D3 (six cells). If
                    // the start column is past the end column, only the start column of each row
                    // is visited.
                    if (column < columnEnd) {
                        column++;
                        identifier = string.Concat(ExcelConverter.GetColumnLetter(column + 1), row.ToString());
                    } else if (row < rowEnd) {
                        column = columnStart;
                        identifier = string.Concat(ExcelConverter.GetColumnLetter(column + 1), (++row).ToString());
                    } else {
                        done = true;
                    }
                } while (!done);
                t.Commit();
                // Nodes are ordered in visiting order, reused and newly created alike; GetState is
                // then called for every cell under Cells.
                Order(nodes, locked);
                foreach (var cell in Cells) {
                    cell.GetState();
                }
            }
        }
    }
}
