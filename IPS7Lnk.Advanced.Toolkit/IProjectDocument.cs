internal interface IProjectDocument : IPS7Lnk.Advanced.ProjectModel.IPlcProjectDataStore, IPS7Lnk.Advanced.ProjectModel.IPlcProjectStore
{
	ProjectDefaults GetStorage();

	OperandDefaultReadOnlyList GetSettings();
}
