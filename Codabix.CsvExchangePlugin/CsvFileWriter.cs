using Codabix;
using System.Collections.Generic;
using Lorvirix;

/// <summary>
/// Provides access to reading and writing CSV data from within a file server.
/// </summary>
internal sealed partial class CsvFileWriter
{
    static readonly System.Text.Encoding UTF8 = new System.Text.UTF8Encoding(false);

    private readonly IObservableItem storage;

    private readonly CodabixNodeQueryExpression fileQueryExpression;

    private readonly bool hasHeader;

    private readonly char columnSeparator;

    private readonly List<ColumnBase> columns;

    private readonly CsvWriteState writeState;

    private NameList headerNames;

    /// <summary>
    /// Creates a new instance with the specified parameters.
    /// </summary>
    public CsvFileWriter(IObservableItem storage, CodabixNodeQueryExpression fileQueryExpression, bool hasHeader, char columnSeparator = ';')
    {
        Guard.DenyNull(storage, nameof(storage));
        Guard.DenyNull(fileQueryExpression, nameof(fileQueryExpression));

        this.storage = storage;
        this.fileQueryExpression = fileQueryExpression;
        this.hasHeader = hasHeader;
        this.columnSeparator = columnSeparator;
        this.columns = new List<ColumnBase>();
        this.writeState = new CsvWriteState();
    }
}
