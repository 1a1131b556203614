internal interface IProjectLibrary : IPS7Lnk.Advanced.ProjectModel.IPlcProjectDataStore, IPS7Lnk.Advanced.ProjectModel.IPlcProjectStore
{
	ViewSettings GetViewSettings();

	ConfigReader GetConfigReader();

	ReadOnlyItems GetConnectionSlots();
}
