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

	public TableDescriptor(string name, IReadOnlyList<ParameterDefinition> columns, bool providesMaxId = false, CodabixBackupScanOptions scanOptions = default, bool hasIdColumn = false, bool isHistory = false)
	{
		this.name = name;
		this.columns = columns;
		this.providesMaxId = providesMaxId;
		this.scanOptions = scanOptions;
		this.hasIdColumn = hasIdColumn;
		this.isHistory = isHistory;
	}
}
