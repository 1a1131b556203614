using System.Collections.Generic;
using Codabix.Engine.Backup;

internal sealed class TableDescriptor
{
	private readonly string name;
	private readonly IReadOnlyList<ParameterDefinition> columns;
	private readonly bool providesMaxId;
	private readonly CodabixBackupScanOptions scanOptions;
	private readonly bool hasIdColumn;
	private readonly bool isHistory;

	public TableDescriptor(string name, IReadOnlyList<ParameterDefinition> columns, bool hasIdColumn = false, CodabixBackupScanOptions scanOptions = default, bool providesMaxId = false, bool isHistory = false)
	{
		this.name = name;
		this.columns = columns;
		this.providesMaxId = providesMaxId;
		this.scanOptions = scanOptions;
		this.hasIdColumn = hasIdColumn;
		this.isHistory = isHistory;
	}

	public string GetName() => name;

	public IReadOnlyList<ParameterDefinition> GetColumns() => columns;

	/// <summary>Whether the table's largest id bounds the ids of the nodes whose history is backed up.</summary>
	public bool ProvidesMaxId() => providesMaxId;

	/// <summary>The scan option without which the table's rows are left out (default: always included).</summary>
	public CodabixBackupScanOptions GetScanOptions() => scanOptions;

	public bool HasIdColumn() => hasIdColumn;

	public bool IsHistory() => isHistory;

	public TableDescriptor(string name, List<ParameterDefinition> columns, bool hasIdColumn = false, CodabixBackupScanOptions scanOptions = default, bool providesMaxId = false, bool isHistory = false)
		: this(name, (IReadOnlyList<ParameterDefinition>)columns, hasIdColumn, scanOptions, providesMaxId, isHistory)
	{
	}
}
