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

	/// <summary>
	/// Creates the project file at <paramref name="entryPath"/> (relative to the project directory) and returns the stream its
	/// content is written to; or null when the restore leaves the file out (project files or log files not restored).
	/// </summary>
	public Stream? OpenEntryStream(string[] entryPath)
	{
		if (!scanOptions.IsSet(CodabixBackupScanOptions.ProjectDirectory) || entryPath.Length == 0)
			return null;
		if (!scanOptions.IsSet(CodabixBackupScanOptions.Logfiles) && BackupScanner.IsLogfilePath(entryPath))
			return null;

		string directoryPath = Path.GetFullPath(directory.FullName);
		string filePath = Path.GetFullPath(Path.Combine(directoryPath, Path.Combine(entryPath)));
		if (!filePath.StartsWith(Path.TrimEndingDirectorySeparator(directoryPath) + Path.DirectorySeparatorChar, System.StringComparison.Ordinal))
			throw new InvalidDataException("The backup contains a file outside of the project directory.");

		Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
		return File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
	}
}
