/*
 * Describes a file-based format by its name and a normalised extension, and keeps one shared
 * instance per format class through the registry in PlcProjectFormatType.
 */
using System;
using System.Diagnostics;
using IPS7Lnk.Advanced.Toolkit;

namespace IPS7Lnk.Advanced.ProjectModel
{
	public abstract class PlcProjectFileFormatType : PlcProjectFormatType, IPlcProjectFileFormatType, IPlcProjectFormatType
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string fileExtension;

		internal PlcProjectFileFormatType(string name, string extension)
			: base(name)
		{
			// The extension is trimmed, stripped of leading dots and lower-cased, so " .DBF "
			// becomes "dbf".
			fileExtension = extension.Trim().TrimStart('.').ToLowerInvariant();
		}

		public string Extension
		{
			get
			{
				return fileExtension;
			}
		}

		public static IPlcProjectFileFormatType Of<T>(string name, string extension) where T : PlcProjectFileFormat, new()
		{
			Guard.NotNullOrEmpty(name, ResourceStrings.caa(-1055687627));
			Guard.NotNullOrEmpty(extension, ResourceStrings.caa(-1055688952));
			// Only the first call for a given T creates the type; later calls return that instance
			// and ignore their own name and extension.
			return (IPlcProjectFileFormatType)PlcProjectFormatType.Of<T>(() => new FileFormatType<T>(name, extension));
		}

		public override string ToString()
		{
			return string.Format(ResourceStrings.caa(-1055688936), Name, fileExtension);
		}
	}
}
