/*
 * Produces backup scan items lazily and in a fixed order. First comes a data index record stamped
 * with the current UTC time and the scan options. Then come the project settings, then the data
 * table entries, and last the files under chosen installation subfolders. Each later stage runs
 * only when its option flag is set and its constructor argument is non-null.
 */
using Codabix.Configuration;
using Codabix.Engine.Backup;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

internal sealed partial class BackupScanner
	: BackupSourceBase, IEnumerable<ScanItem>
{
	/// <summary>
	/// Subfolders are scanned in this order under the installation root. A null option means the
	/// folder is always taken when the environment is scanned; otherwise its flag must also be set,
	/// so "logs" is scanned only when JSON is set.
	/// </summary>
	public static readonly IReadOnlyList<(string relativePath, CodabixBackupScanOptions? scanOption)> SubfolderRules = new (string, CodabixBackupScanOptions?)[] {
		(CodabixProjectSettings.UserdataFolderName, null),
		("logs", CodabixBackupScanOptions.JSON),
		(CodabixProjectSettings.WebfilesFolderName, null),
		(CodabixProjectSettings.CodabixDashboardsFolderName, null),
		(CodabixProjectSettings.PluginsFolderName, null),
	};

	private readonly CodabixBackupScanOptions options;
	private readonly CodabixProjectSettings? settings;
	private readonly EntryCollection? sources;
	private readonly DirectoryInfo? root;

	public BackupScanner(CodabixBackupScanOptions scanOptions, CodabixProjectSettings? projectSettings, EntryCollection? dataTableIterable, DirectoryInfo? codabixInstallationDirectory)
	{
		this.options = scanOptions;
		this.settings = projectSettings;
		this.sources = dataTableIterable;
		this.root = codabixInstallationDirectory;
	}

	/// <summary>
	/// As an iterator, nothing runs until the first MoveNext, and each new enumeration builds a
	/// fresh index record and checks the folders again.
	/// </summary>
	public IEnumerator<ScanItem> GetEnumerator()
	{
		yield return new DataIndexRecord(new CodabixBackupDataIndex(DateTime.UtcNow, CodabixGlobalSettings.PublishVersion, 24, this.options));
		if (this.options.IsSet(CodabixBackupScanOptions.CODABIX_APPLICATION) && this.settings is not null)
		{
			yield return new ProjectSettingsRecord(this.settings, this.options.IsSet(CodabixBackupScanOptions.JSON_SCHEMA));
		}
		if (this.options.IsSet(CodabixBackupScanOptions.DATA) && this.sources is not null)
		{
			foreach (var dataTable in this.sources)
			{
				yield return dataTable;
			}
		}
		if (this.options.IsSet(CodabixBackupScanOptions.CODABIX_ENVIRONMENT) && this.root is not null)
		{
			foreach (var relative in SubfolderRules)
			{
				if (relative.scanOption is not null && !this.options.IsSet(relative.scanOption.Value))
				{
					continue;
				}
				var file = new DirectoryInfo(Path.Combine(this.root.FullName, relative.relativePath));
				// A missing subfolder is skipped, not an error.
				if (!file.Exists)
				{
					continue;
				}
				// The path starts with the folder's relative name, so every file below it is
				// placed under that segment.
				var currentPath = new List<string>();
				currentPath.Add(relative.relativePath);
				foreach (var data in this.EnumerateFiles(file, currentPath))
				{
					yield return data;
				}
			}
		}
	}
}
