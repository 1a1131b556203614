/*
 * Pairs table descriptors with parameter definitions, which GetSequences returns as the database's
 * sequences.
 */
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

	public IReadOnlyList<TableDescriptor> GetTables() => tables;

	/// <summary>The sequences of the database (their current values are carried over).</summary>
	public IReadOnlyList<ParameterDefinition> GetSequences() => columns;

	/// <summary>
	/// The cast makes the call bind to the IReadOnlyList constructor; without it, overload
	/// resolution would pick this List constructor and call itself.
	/// </summary>
	public TableDefinition(List<TableDescriptor> tables, List<ParameterDefinition> columns)
		: this((IReadOnlyList<TableDescriptor>)tables, columns)
	{
	}
}
