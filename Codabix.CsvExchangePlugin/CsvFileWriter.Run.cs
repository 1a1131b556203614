using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Codabix;

/// <summary>
/// The file the writer read or wrote last (the sync actions apply to it).
/// </summary>
internal sealed class CsvWriteState
{
    public string? FilePath { get; set; }
}

internal sealed partial class CsvFileWriter
{
    public List<ColumnBase> GetColumns() => columns;

    public IObservableItem GetStorage() => storage;

    public string? GetFilePath() => writeState.FilePath;

    /// <summary>
    /// The file path: the expression's node identifiers ("${/Nodes/Name}") replaced by their values, then the environment variables.
    /// </summary>
    public string ResolveFilePath(ICodabixNodeLock nodeLock)
    {
        string path = fileQueryExpression.Replace(identifier => Convert.ToString(nodeLock.FindNode(identifier)?.Value?.Value, CultureInfo.InvariantCulture) ?? string.Empty);
        writeState.FilePath = Environment.ExpandEnvironmentVariables(path);
        storage.SetLocation(writeState.FilePath);
        return writeState.FilePath;
    }

    private List<ColumnBase> OrderedColumns => columns.OrderBy(c => c.Index).ToList();

    /// <summary>
    /// The row of the columns' current values (node values and the trigger time).
    /// </summary>
    public NameList CreateRow(DateTime triggerTime) => new NameList(OrderedColumns.Select(c => c.GetText(triggerTime)).ToArray());

    /// <summary>
    /// Appends a row to the file; a new file gets the header line first when the file has one.
    /// </summary>
    public void WriteRow(NameList row)
    {
        headerNames ??= new NameList(OrderedColumns.Select(c => c.Name).ToArray());
        storage.WriteBytes(UTF8.GetBytes(row.ToLine(columnSeparator)), true, hasHeader ? UTF8.GetBytes(headerNames.ToLine(columnSeparator)) : null);
    }

    /// <summary>
    /// The node values of the file's rows, row by row; a row's values get the time of its creation timestamp column (else now).
    /// </summary>
    public List<List<CodabixWriteNodeValueTuple>> ReadRows(byte[] content)
    {
        var rows = new List<List<CodabixWriteNodeValueTuple>>();
        var lines = NameList.Parse(UTF8.GetString(content).TrimStart('\uFEFF'), columnSeparator);
        foreach (var line in lines.Skip(hasHeader ? 1 : 0))
        {
            var timestamp = DateTime.UtcNow;
            var values = new List<CodabixWriteNodeValueTuple>();
            try
            {
                foreach (var column in columns.OfType<TimestampColumn>().Where(c => c.Kind == TimestampKind.CreationTimestamp && c.Index < line.Count))
                {
                    timestamp = column.ParseTime(line[column.Index]);
                }

                foreach (var column in columns.OfType<NodeChannelSettings>().Where(c => c.Index < line.Count))
                {
                    values.Add(new CodabixWriteNodeValueTuple(column.Node, new CodabixNodeValue(column.ParseValue(line[column.Index]), timestamp)));
                }
            }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
            {
                CodabixRuntimeLog.LogError($"CSV Exchange: file \"{writeState.FilePath}\": row {rows.Count + 1} is skipped: {ex.Message}");
                continue;
            }

            rows.Add(values);
        }

        return rows;
    }
}

internal sealed partial class NodeServiceHolder
{
    /// <summary>
    /// Runs the function in a node lock of the given mode.
    /// </summary>
    public T Run<T>(CodabixNodeLockMode mode, Func<ICodabixNodeLock, T> function)
    {
        using var nodeLock = _nodeService.EnterLock(mode);
        return function(nodeLock);
    }

    public void WriteValues(List<CodabixWriteNodeValueTuple> values) => Run(CodabixNodeLockMode.Write, nodeLock => nodeLock.WriteNodeValues(values));
}
