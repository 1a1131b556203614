/*
 * Scan item holding a database kind, a version string and a byte count, all fixed at construction;
 * GetName returns the version string and GetId returns the byte count.
 */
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

	public DatabaseKind GetDatabaseKind() => databaseKind;

	/// <summary>The name of the sequence.</summary>
	public string GetName() => version;

	/// <summary>The current value of the sequence.</summary>
	public long GetId() => totalBytes;
}
