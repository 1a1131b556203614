internal interface ProjectStoreImpl : IPS7Lnk.Advanced.ProjectModel.IPlcProjectDataStore, IPS7Lnk.Advanced.ProjectModel.IPlcProjectStore
{
	ProjectDirectory GetBlockStore();

	SiemensProjectDirectory GetSettingsStore();

	ProjectStoreFolder GetDeviceStore();

	ProjectDirectoryStore GetStationStore();

	TextRecordFile GetProjectFile();

	ProjectFiles GetSymbolStore();

	ProjectArchiveStore GetArchiveStore();

	void LoadDirectories();
}
