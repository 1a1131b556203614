using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

// The project store factory of the XML projects (IPS7, Utf8ProjectFileFormat): an XmlProjectStore.
internal sealed class AlternateStoreFileFactory : PlcProjectStoreFileFactory
{
	public AlternateStoreFileFactory()
		: base(new Utf8ProjectFileFormat().Type)
	{
	}

	protected override PlcProjectStoreFile CreateCore(PlcProjectStorage storage, PlcProjectFileFormat format)
	{
		return format is Utf8ProjectFileFormat ? new XmlProjectStore(storage) : null;
	}
}

// A PLC project on a data store (IPlcProjectDataStore): its devices and name are the store's.
internal sealed class StoredPlcProject : PlcProject
{
	internal StoredPlcProject(IPlcProjectDataStore store)
		: base(store)
	{
	}
}

internal sealed partial class ProjectFactory
{
	internal static ProjectFactory GetInstance() => instance ??= new ProjectFactory();
}
