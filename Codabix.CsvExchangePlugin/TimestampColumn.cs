/// <summary>
/// Represents generic column contents from within a CSV file.
/// </summary>
internal sealed partial class TimestampColumn : ColumnBase
{
    private readonly TimestampKind mode;
    private readonly string format;

    public TimestampColumn(int columnIndex, string columnName, TimestampKind mode, string converter = null)
        : base(columnIndex, columnName)
    {
        this.mode = mode;
        this.format = converter;
    }
}
