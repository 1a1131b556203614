using System;
using System.IO;

namespace Codabix.Logging;

public partial class CodabixLogger
{
	private static readonly string formattedLogFileRotationSize = $"{logFileRotationTriggerSize / (1024 * 1024)} MiB";

	/// <summary>
	/// Returns whether the file is this log file or one of its rotated files ("name-timestamp-n") and was last written more than the retention days ago.
	/// </summary>
	private static bool IsOurLogFile(FileInfo fileInfo, string candidateFilenameWithoutExtension, string filenameWithoutExtension, int daysToKeepMax)
	{
		bool isOurs = candidateFilenameWithoutExtension == filenameWithoutExtension
			|| candidateFilenameWithoutExtension.StartsWith(filenameWithoutExtension + "-", StringComparison.Ordinal);

		return isOurs && fileInfo.LastWriteTimeUtc < DateTime.UtcNow.AddDays(-daysToKeepMax);
	}
}
