internal interface IProjectStoreProvider : IPS7Lnk.Advanced.ProjectModel.IPlcProjectDataStore, IPS7Lnk.Advanced.ProjectModel.IPlcProjectStore
{
	XmlProjectNode GetStore();
}
