/*
 * Immutable pair of a parameter name and its DbType, both set once in the constructor.
 */
using System.Data;

internal sealed class ParameterDefinition
{
	private readonly string name;
	private readonly DbType dataType;

	public ParameterDefinition(string name, DbType dataType)
	{
		this.name = name;
		this.dataType = dataType;
	}

	public string GetName() => name;

	public DbType GetDataType() => dataType;
}
