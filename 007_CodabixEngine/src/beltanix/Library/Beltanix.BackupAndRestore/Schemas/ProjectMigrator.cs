using System.Collections.Generic;
using System.IO;
using Beltanix.Configuration;

internal sealed class ProjectMigrator : IBackupScanner
{
	private readonly BeltanixProjectSettings _settings;
	private readonly ConnectionProvider _connectionProvider;
	private readonly DirectoryInfo _resultDirectory;

	public ProjectMigrator(BeltanixProjectSettings settings, ConnectionProvider connection_provider, DirectoryInfo result_directory)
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
}
