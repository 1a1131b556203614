using System;
using Codabix.Engine.Backup;
using System.Collections.Generic;
using System.IO;

internal sealed partial class BackupScanner
{
	/// <summary>
	/// Enumerates the files (not hidden) of <paramref name="directory"/> and its subdirectories; <paramref name="path"/> holds the
	/// path segments of the directory relative to the project directory.
	/// </summary>
	private IEnumerable<ScanItem> EnumerateFiles(DirectoryInfo directory, List<string> path)
		=> this.EnumerateDirectory(directory, path);

	/// <summary>
	/// Gets whether the project file at <paramref name="path"/> is in the folder of the log files (see <see cref="SubfolderRules"/>).
	/// </summary>
	internal static bool IsLogfilePath(IReadOnlyList<string> path)
	{
		if (path.Count == 0)
			return false;

		foreach (var (relativePath, scanOption) in SubfolderRules)
		{
			if (scanOption == CodabixBackupScanOptions.Logfiles && string.Equals(relativePath, path[0], StringComparison.OrdinalIgnoreCase))
				return true;
		}
		return false;
	}
}
