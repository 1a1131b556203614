/*
 * Immutable pair of a column name and its DbType, set once at construction.
 */
using System.Data;

internal sealed class ColumnDefinition
{
	private readonly string name;
	private readonly DbType dataType;

	public ColumnDefinition(string name, DbType dataType)
	{
		this.name = name;
		this.dataType = dataType;
	}

	public string GetName() => name;

	public DbType GetDataType() => dataType;
}
