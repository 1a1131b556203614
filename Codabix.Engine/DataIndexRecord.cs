/*
 * Scan item that carries one backup data index and returns it unchanged.
 */
using Codabix.Engine.Backup;

internal sealed class DataIndexRecord : ScanItem
{
	private readonly CodabixBackupDataIndex index;

	public DataIndexRecord(CodabixBackupDataIndex index)
	{
		this.index = index;
	}

	public CodabixBackupDataIndex GetBackupIndex() => index;
}
