using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Lorvirix;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

internal sealed partial class NodeSyncChannel
{
    /// <summary>
    /// Registers the readers and writers on the cell nodes of the sheets and their ranges and starts the worker.
    /// </summary>
    public void InitFileTrigger()
    {
        Initializer?.Initialize();
        foreach (ExcelSheetEntity sheet in Channel.Sheets)
        {
            var regions = new List<(ExcelRangeEntity, ICodabixNodeReader?, ICodabixNodeWriter?)>();
            foreach (ExcelRangeEntity range in sheet.Regions)
            {
                var rangeReader = new CellNodeReader(this, range, Channel, sheet);
                var rangeWriter = new CellNodeWriter(this, range, Channel, sheet);
                Register(range.Cells, rangeReader, rangeWriter);
                regions.Add((range, rangeReader, rangeWriter));
            }
            var reader = new RegionNodeReader(this, sheet, Channel);
            var writer = new RegionNodeWriter(this, sheet, Channel);
            Register(sheet.Cells, reader, writer);
            Sheets.Add((sheet, reader, writer, regions));
        }
        Active = true;
        Thread = new Thread(Run) { IsBackground = true, Name = "Excel Exchange " + Channel.Name };
        Thread.Start();
    }

    private static void Register(CellCollection cells, ICodabixNodeReader reader, ICodabixNodeWriter writer)
    {
        foreach (CellEntity cell in cells)
        {
            cell.Binding.Node.RegisterReader(reader);
            cell.Binding.Node.RegisterWriter(writer);
        }
    }

    private static void Unregister(CellCollection cells, ICodabixNodeReader? reader, ICodabixNodeWriter? writer)
    {
        foreach (CellEntity cell in cells)
        {
            if (reader != null)
            {
                cell.Binding.Node.UnregisterReader(reader);
            }
            if (writer != null)
            {
                cell.Binding.Node.UnregisterWriter(writer);
            }
        }
    }

    /// <summary>
    /// Reads every cell of the channel from the workbook now.
    /// </summary>
    public Task TriggerDirectRead()
    {
        var reads = new List<Task>();
        foreach (var (sheet, reader, _, regions) in Sheets)
        {
            reads.Add(reader!.ReadValuesAsync(sheet.Cells.Select(c => c.Binding.Node).ToList()));
            foreach (var (range, rangeReader, _) in regions)
            {
                reads.Add(rangeReader!.ReadValuesAsync(range.Cells.Select(c => c.Binding.Node).ToList()));
            }
        }
        return Task.WhenAll(reads);
    }

    /// <summary>
    /// Unregisters the readers and writers (the channel stops).
    /// </summary>
    public void DisableFileTrigger()
    {
        Active = false;
        foreach (var (sheet, reader, writer, regions) in Sheets)
        {
            Unregister(sheet.Cells, reader, writer);
            foreach (var (range, rangeReader, rangeWriter) in regions)
            {
                Unregister(range.Cells, rangeReader, rangeWriter);
            }
        }
        Sheets.Clear();
    }

    /// <summary>
    /// Ends the worker after the queued jobs and closes the connection.
    /// </summary>
    public void DisableRemoteMonitor()
    {
        lock (Jobs)
        {
            Stop = true;
        }
        NewJobs.Release();
        Thread?.Join();
        Shutdown = true;
        Initializer?.Dispose();
    }

    private void EnqueueJob(WorkRequest request)
    {
        lock (Jobs)
        {
            if (!Stop)
            {
                Jobs.Add(request);
                NewJobs.Release();
                return;
            }
        }
        request.Fail(new InvalidOperationException("The channel is stopped."));
    }

    private void Run()
    {
        while (true)
        {
            NewJobs.Wait();
            WorkRequest request;
            lock (Jobs)
            {
                if (Jobs.Count == 0)
                {
                    if (Stop)
                    {
                        return;
                    }
                    continue;
                }
                request = Jobs[0];
                Jobs.RemoveAt(0);
            }
            try
            {
                Execute(request);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                CodabixRuntimeLog.LogError($"[Error] Excel file '{request.GetFileName()}': {ex.Message}");
                request.Fail(ex);
            }
        }
    }

    private void Execute(WorkRequest request)
    {
        // a file name changed in the settings starts a new file
        Password = request.GetFileName() ?? Password;
        if (Password != LastPassword)
        {
            LastPassword = Password;
        }
        var workbook = Exporter.Load(Password);
        var sheet = workbook.GetSheet(request.GetSheetName()) ?? workbook.CreateSheet(request.GetSheetName());
        var (rowShift, columnShift) = request.GetShift();
        if (request.IsWrite)
        {
            foreach (var item in request.Items)
            {
                var (row, column) = GetAddress(item.NodeOf.Name);
                var sheetRow = sheet.GetRow(row + rowShift) ?? sheet.CreateRow(row + rowShift);
                var cell = sheetRow.GetCell(column + columnShift) ?? sheetRow.CreateCell(column + columnShift);
                SetCellValue(cell, item.ValueOf);
            }
            Exporter.Save(workbook, Password);
            request.Complete(request.Items.Select(_ => (CodabixNodeValueStatus?)null).ToList());
        }
        else
        {
            var values = new List<CodabixWriteNodeValueTuple>();
            foreach (var item in request.Items)
            {
                var (row, column) = GetAddress(item.NodeOf.Name);
                var cell = sheet.GetRow(row + rowShift)?.GetCell(column + columnShift);
                object? value = GetCellValue(cell);
                if (value != null && item.NodeOf.ValueType != null)
                {
                    value = CodabixConvert.ChangeType(value, item.NodeOf.ValueType, CultureInfo.InvariantCulture);
                }
                values.Add(new CodabixWriteNodeValueTuple(item.NodeOf, new CodabixNodeValue(value)));
            }
            // values from the file: stored in the nodes, not handed to their writers (this worker), which would wait for itself
            using (var nodeLock = NodeService.EnterLock(CodabixNodeLockMode.Write))
            {
                nodeLock.WriteNodeValuesScheduled(values);
            }
            request.Complete(null);
        }
    }

    private static readonly Regex CellAddress = new Regex(@"^([A-Za-z]+)([0-9]+)$");

    /// <summary>
    /// The zero-based row and column of a cell name such as "B3".
    /// </summary>
    private static (int, int) GetAddress(string name)
    {
        var match = CellAddress.Match(name);
        if (!match.Success)
        {
            throw new FormatException($"'{name}' is not a cell address.");
        }
        return (int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) - 1, (int)ExcelConverter.GetColumnIndex(match.Groups[1].Value));
    }

    private static object? GetCellValue(ICell? cell)
    {
        if (cell == null)
        {
            return null;
        }
        var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
        return type switch
        {
            CellType.Numeric => cell.NumericCellValue,
            CellType.Boolean => cell.BooleanCellValue,
            CellType.String => cell.StringCellValue,
            _ => null
        };
    }

    private static void SetCellValue(ICell cell, object? value)
    {
        switch (value)
        {
            case null:
                cell.SetBlank();
                break;
            case bool b:
                cell.SetCellValue(b);
                break;
            case string s:
                cell.SetCellValue(s);
                break;
            case IConvertible c when value is not DateTime:
                cell.SetCellValue(c.ToDouble(CultureInfo.InvariantCulture));
                break;
            default:
                cell.SetCellValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                break;
        }
    }

    private sealed partial class CellNodeWriter
    {
        internal sealed partial class WriteClosure
        {
            public NodeWriteItem CreateItem(CodabixWriteNodeValueTuple tuple) => new NodeWriteItem(tuple.Node, tuple.Value.Value);

            public void Complete(IReadOnlyList<CodabixNodeValueStatus?> statuses) => completion.SetResult(statuses);
        }
    }

    private sealed partial class RegionNodeWriter
    {
        internal sealed partial class RegionWriteClosure
        {
            public NodeWriteItem CreateItem(CodabixWriteNodeValueTuple tuple) => new NodeWriteItem(tuple.Node, tuple.Value.Value);

            public void Complete(IReadOnlyList<CodabixNodeValueStatus?> statuses) => completion.SetResult(statuses);
        }
    }

    private sealed partial class CellNodeReader
    {
        internal sealed partial class ReadClosure
        {
            public NodeWriteItem CreateItem(ICodabixNode node) => new NodeWriteItem(node, null);

            public void Complete() => completion.SetResult();
        }
    }

    private sealed partial class RegionNodeReader
    {
        private NodeWriteItem CreateItem(ICodabixNode node) => new NodeWriteItem(node, null);
    }

    private sealed partial class NodeWriteItem
    {
        public NodeWriteItem(ICodabixNode node, object? value)
        {
            Node = node;
            Value = value;
            Type = node.ValueType;
        }

        public ICodabixNode NodeOf => Node!;

        public object? ValueOf => Value;
    }

    private partial struct WorkRequest
    {
        private Action<IReadOnlyList<CodabixNodeValueStatus?>>? WriteCompleted;

        public List<Action>? Callbacks { get; set; }

        public List<NodeWriteItem> Items
        {
            get => NodeItems ?? new List<NodeWriteItem>();
            set => NodeItems = value;
        }

        public bool IsWrite => Mode == WriteMode.Write;

        public string? GetFileName() => FileName;

        public string? GetSheetName() => SheetName;

        public void Set(string? sheetName) => SheetName = sheetName;

        public void Set(ExcelSheetEntity? sheet) => Sheet = sheet;

        public void Set(Action<IReadOnlyList<CodabixNodeValueStatus?>> completed) => WriteCompleted = completed;

        public void Set(int rowOffset) => RowOffset = rowOffset;

        public void Set(bool typeCheck) => TypeCheck = typeCheck;

        public void Set(ValueKind kind) => Kind = kind;

        public void Set(ExcelRangeEntity? range) => Range = range;

        public void SetInput(int readIndex) => ReadIndex = readIndex;

        public void SetInput(string? fileName) => FileName = fileName;

        public void SetWriteIndex(int writeIndex) => WriteIndex = writeIndex;

        public void SetLayout(int columnOffset) => ColumnOffset = columnOffset;

        public void SetLayout(string? area) => Label = area;

        public void SetLayout(bool formatClear) => FormatClear = formatClear;

        /// <summary>
        /// The shift of a range's cells: the row offset counts from row 1, the read or write index adds rows.
        /// </summary>
        public (int, int) GetShift()
        {
            if (Range == null)
            {
                return (0, 0);
            }
            int index = IsWrite ? WriteIndex : ReadIndex;
            return (Math.Max(RowOffset - 1, 0) + Math.Max(index, 0), ColumnOffset);
        }

        public void Complete(IReadOnlyList<CodabixNodeValueStatus?>? statuses)
        {
            WriteCompleted?.Invoke(statuses!);
            Callbacks?.ForEach(callback => callback());
        }

        public void Fail(Exception exception)
        {
            var bad = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, exception.Message);
            WriteCompleted?.Invoke(Items.Select(_ => (CodabixNodeValueStatus?)bad).ToList());
            Callbacks?.ForEach(callback => callback());
        }
    }
}
