using Codabix.Engine.Backup;
using System.IO;

internal sealed class BackupSource
	: IBackupEntrySource
{
	private readonly CodabixBackupScanOptions scanOptions;
	private readonly DirectoryInfo directory;

	public BackupSource(CodabixBackupScanOptions scanOptions, DirectoryInfo directory)
	{
		this.scanOptions = scanOptions;
		this.directory = directory;
	}
}
