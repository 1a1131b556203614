/// <summary>
/// Scan item carrying one database descriptor, returned unchanged by GetDescriptor.
/// </summary>
internal sealed class ScanSource
	: BackupItem, ScanItem
{
	private readonly DatabaseDescriptor database;

	public ScanSource(DatabaseDescriptor database)
	{
		this.database = database;
	}

	public DatabaseDescriptor GetDescriptor() => database;
}
