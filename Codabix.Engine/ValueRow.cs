/*
 * Backup and scan item holding one row's values, in the table's column order.
 */
using System.Collections.Generic;

internal sealed class ValueRow : BackupItem, ScanItem
{
	private readonly IReadOnlyList<object> values;

	public ValueRow(IReadOnlyList<object> values)
	{
		this.values = values;
	}

	public IReadOnlyList<object> GetValues() => values;
}
