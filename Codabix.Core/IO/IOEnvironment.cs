using System.IO;

namespace Codabix.IO
{
	/// <summary>
	/// Provides directories of the file system environment of the running process.
	/// </summary>
	public static class IOEnvironment
	{
		//============================================================
		// TemporaryProcessDirectory

		/// <summary>
		/// Gets the temporary directory of this process (created on first use), ending with a directory separator.
		/// </summary>
		public static string TemporaryProcessDirectory
		{
			get
			{
				if (p_temporaryProcessDirectory == null)
				{
					string path = Path.Combine(Path.GetTempPath(), "Codabix", System.Environment.ProcessId.ToString(System.Globalization.CultureInfo.InvariantCulture));
					Directory.CreateDirectory(path);
					p_temporaryProcessDirectory = path + Path.DirectorySeparatorChar;
				}
				return p_temporaryProcessDirectory;
			}
		}

		private static volatile string p_temporaryProcessDirectory;
	}
}
