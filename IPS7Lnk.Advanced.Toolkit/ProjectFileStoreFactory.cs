/*
 * Passes the UTF-8 project format instance to its base. CreateCore builds a
 * SettingsFileProjectStore only for a Utf8ProjectFormat and returns null for any other format.
 */
using System.Diagnostics;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

internal sealed partial class ProjectFileStoreFactory : PlcProjectStoreFileFactory
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static ProjectFileStoreFactory instance;

	internal ProjectFileStoreFactory()
		: base(Utf8ProjectFormat.GetInstance())
	{
	}

	protected override PlcProjectStoreFile CreateCore(PlcProjectStorage storage, PlcProjectFileFormat format)
	{
		if (format is Utf8ProjectFormat)
		{
			return new SettingsFileProjectStore(storage);
		}
		return null;
	}
}
