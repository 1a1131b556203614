using Codabix.Common;

internal sealed class DatabaseTarget
	: BackupItem, ScanItem
{
	private readonly DatabaseKind databaseKind;
	private readonly string version;
	private readonly long totalBytes;

	public DatabaseTarget(DatabaseKind databaseKind, string version, long totalBytes)
	{
		this.databaseKind = databaseKind;
		this.version = version;
		this.totalBytes = totalBytes;
	}
}
