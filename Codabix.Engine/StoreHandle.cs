/// <summary>
/// Backup and scan item carrying the PathSource that EntryCollection yields for the default
/// database.
/// </summary>
internal sealed class StoreHandle : BackupItem, ScanItem
{
	private readonly PathSource pathSource;

	public StoreHandle(PathSource pathSource)
	{
		this.pathSource = pathSource;
	}

	public PathSource GetPathSource() => pathSource;
}
