using Lorvirix;

/// <summary>
/// Represents a single column of a CSV file.
/// </summary>
internal abstract partial class ColumnBase
{
    private int columnIndex;
    private readonly string columnName;

    public ColumnBase(int columnIndex, string columnName)
    {
        Guard.DenyOutOfRange(columnIndex, nameof(columnIndex), 0, int.MaxValue);

        this.columnIndex = columnIndex;
        this.columnName = columnName;
    }
}
