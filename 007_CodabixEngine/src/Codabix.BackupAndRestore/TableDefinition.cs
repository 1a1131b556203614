using System.Collections.Generic;

internal sealed class TableDefinition
{
	private readonly IReadOnlyList<TableDescriptor> tables;
	private readonly IReadOnlyList<ParameterDefinition> columns;

	public TableDefinition(IReadOnlyList<TableDescriptor> tables, IReadOnlyList<ParameterDefinition> columns)
	{
		this.tables = tables;
		this.columns = columns;
	}
}
