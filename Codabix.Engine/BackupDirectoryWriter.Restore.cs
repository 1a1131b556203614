using System;
using System.IO;
using Codabix.Common;
using Codabix.Configuration;
using Codabix.Engine.Backup;

/// <summary>
/// Restores a backup into a project directory: the project settings, the project files and the project databases
/// (the databases are made empty and filled by a <see cref="QueryExecutor"/>). The project directory is locked while restoring.
/// </summary>
internal sealed partial class BackupDirectoryWriter
{
	private bool directoryLocked;

	public void Write(CodabixBackupDataIndex dataIndex)
	{
		ProjectMigrator.RenewBackupSchemaVersion(dataIndex);
		index = dataIndex;

		pathInfo.Create();
		triggerTableScanBegin?.Invoke();
		directoryLocked = true;

		if (options.IsSet(CodabixBackupScanOptions.ProjectDirectory))
			internalIndexWriter = new BackupSource(options, pathInfo);
	}

	public void Write(CodabixProjectSettings projectSettings, bool isProjectCreation)
	{
		if (!options.IsSet(CodabixBackupScanOptions.ProjectSettings))
			return;

		var settingsData = new CodabixSettingsJData();
		projectSettings.Write(settingsData);
		using (var settingsStream = File.Open(CodabixProjectSettings.GetProjectSettingsFilePath(path), FileMode.Create, FileAccess.Write, FileShare.None))
			settingsData.Save(settingsStream);

		// The password key of the settings is restored only with the security keys.
		if (isProjectCreation && options.IsSet(CodabixBackupScanOptions.SecurityKeys))
			projectSettings.PasswordSecurity.SaveToDirectory(path);

		fileExists = true;
	}

	public IBackupWriter? GetWriter()
	{
		if (!options.IsSet(CodabixBackupScanOptions.Database))
			return null;

		if (tableWriter == null)
		{
			var (mainConnection, dialect) = connectionGetter(path, settings, DatabaseKind.Main);
			try
			{
				var (historyConnection, _) = connectionGetter(path, settings, DatabaseKind.History);
				tableWriter = new QueryExecutor(this, dialect, mainConnection, historyConnection);
			}
			catch
			{
				mainConnection.Dispose();
				throw;
			}
		}

		return tableWriter;
	}

	public IBackupEntrySource? GetEntrySource() => internalIndexWriter;

	public void Complete()
	{
		tableWriter?.Flush();
	}

	/// <summary>
	/// Called by the table writer when the new (empty) databases have been created, before they are filled.
	/// </summary>
	internal void OnDatabaseCreated() => beginOperation?.Invoke();

	private void Dispose(bool disposing)
	{
		if (!disposing)
			return;

		try
		{
			tableWriter?.Dispose();
			tableWriter = null!;
		}
		finally
		{
			if (directoryLocked)
			{
				directoryLocked = false;
				triggerTableScan?.Invoke();
			}
		}
	}
}
