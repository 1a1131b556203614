/*
 * Holds the metadata recorded when a backup was created: the creation time, the engine version
 * text, the backup format number, and the scan options, which may be null. The constructor sets
 * every value once, and read-only properties expose them, so an index never changes after it is
 * built.
 */
using System;

namespace Codabix.Engine.Backup
{
    public class CodabixBackupDataIndex
    {
		private readonly DateTime creationTime;
		private readonly string creationEngineVersion;
		private readonly int creationBackupVersion;
		private readonly CodabixBackupScanOptions? creationScanOptions;

		public CodabixBackupDataIndex(DateTime creationTime, string creationEngineVersion, int creationBackupVersion, CodabixBackupScanOptions? creationScanOptions)
		{
			this.creationTime = creationTime;
			this.creationEngineVersion = creationEngineVersion;
			this.creationBackupVersion = creationBackupVersion;
			this.creationScanOptions = creationScanOptions;
		}

		public DateTime CreationDate => creationTime;
		public string CreationEngineVersion => creationEngineVersion;
		public int CreationBackupVersion => creationBackupVersion;
		public CodabixBackupScanOptions? CreationScanOptions => creationScanOptions;
	}
}
