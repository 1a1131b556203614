/*
 * Produces backup scanners for a project and checks backup format versions. Scan combines the
 * stored connection path and connection getter, the settings, the scan options and the shared
 * default schema into an EntryCollection, then hands it to a BackupScanner that writes to the
 * result directory. RenewBackupSchemaVersion translates a backup's format version through
 * ProjectVersionMap.
 */
using System;
using Codabix.Engine.Backup;
using System.Collections.Generic;
using System.IO;
using Codabix.Configuration;

internal sealed class ProjectMigrator : IBackupScanner
{
	private readonly CodabixProjectSettings _settings;
	private readonly ConnectionProvider _connectionProvider;
	private readonly DirectoryInfo _resultDirectory;

	public ProjectMigrator(CodabixProjectSettings settings, ConnectionProvider connection_provider, DirectoryInfo result_directory)
	{
		this._settings = settings;
		this._connectionProvider = connection_provider;
		this._resultDirectory = result_directory;
	}

	/// <summary>
	/// Набор поддерживаемых версий схем
	/// </summary>
	public static readonly IReadOnlyDictionary<int, int> ProjectVersionMap = new Dictionary<int, int>()
	{
		[24] = 53,
		[23] = 52,
		[22] = 51,
		[21] = 50,
		[20] = 49,
		[19] = 48,
		[18] = 47,
		[17] = 46,
		[16] = 45,
		[15] = 44,
		[14] = 43,
		[13] = 42,
		[12] = 41,
		[10] = 39,
		[9] = 38,
		[8] = 37,
		[7] = 36,
		[6] = 35,
		[5] = 32,
	};

	public BackupSourceBase Scan(CodabixBackupScanOptions scanOptions)
	{
		// The schema comes from SchemaRegistry.GetDefault, one static instance that every scan
		// shares.
		var dataTables = new EntryCollection(
			this._connectionProvider.GetPath(),
			this._settings,
			scanOptions,
			this._connectionProvider.GetConnectionGetter(),
			SchemaRegistry.GetDefault());

		return new BackupScanner(scanOptions, this._settings, dataTables, this._resultDirectory);
	}

	/// <summary>
	/// Checks that the backup described by <paramref name="dataIndex"/> has a format version this engine can read
	/// and returns the database schema version of its data.
	/// </summary>
	public static int RenewBackupSchemaVersion(CodabixBackupDataIndex dataIndex)
	{
		// The keys are not contiguous: format 24 gives schema 53 and format 5 gives 32, while 11,
		// anything below 5 and anything above 24 are absent and throw NotSupportedException.
		if (!ProjectVersionMap.TryGetValue(dataIndex.CreationBackupVersion, out int schemaVersion))
			throw new NotSupportedException($"The backup has the format version {dataIndex.CreationBackupVersion}, which this Codabix version cannot read.");

		return schemaVersion;
	}
}
