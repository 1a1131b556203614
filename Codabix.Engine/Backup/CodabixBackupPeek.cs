/*
 * Pairs a backup's data index with its project settings. The constructor rejects a null for either
 * one, so both properties always return the values it was given and are never null.
 */
using System.IO.Compression;
using Newtonsoft.Json;
using Codabix.Configuration;

namespace Codabix.Engine.Backup
{
    public class CodabixBackupPeek
    {
		private readonly CodabixBackupDataIndex dataIndex;
		private readonly CodabixProjectSettings projectSettings;

		public CodabixBackupPeek(CodabixBackupDataIndex dataIndex, CodabixProjectSettings projectSettings)
		{
			Lorvirix.Guard.DenyNull(dataIndex, nameof(dataIndex));
			Lorvirix.Guard.DenyNull(projectSettings, nameof(projectSettings));
			this.dataIndex = dataIndex;
			this.projectSettings = projectSettings;
		}

		public CodabixBackupDataIndex DataIndex => dataIndex;

        public CodabixProjectSettings ProjectSettings => projectSettings;
    }
}
