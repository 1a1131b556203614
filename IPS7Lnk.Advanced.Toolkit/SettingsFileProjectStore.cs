/*
 * A loadable project file using DefaultFileFormat over the given storage, holding a device
 * collection, a list of connection slots and a project name. The slots list is exposed through a
 * ReadOnlyItems wrapper over the same list, so additions to the list show through the wrapper.
 */
using System.Collections.Generic;
using System.Diagnostics;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

internal sealed partial class SettingsFileProjectStore : LoadableProjectFile, IProjectLibrary, IPlcProjectDataStore, IPlcProjectStore
{
	public SettingsFileProjectStore(PlcProjectStorage storage) : base(storage, new DefaultFileFormat())
	{
		// Both collections are created here, so Devices returns a collection rather than null
		// right after construction.
		this.devices = new PlcDeviceCollection();
		this.connectionSlots = new List<ConnectionSlot>();
		this.readOnlyConnectionSlots = new ReadOnlyItems(this.connectionSlots);
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public static readonly string DefaultProjectName = string.Empty;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ViewSettings viewSettings;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private PlcDeviceCollection devices;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ConfigReader configReader;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string projectName;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<ConnectionSlot> connectionSlots;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ReadOnlyItems readOnlyConnectionSlots;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ConfigSection configSection;

	public PlcDeviceCollection Devices
	{
		get
		{
			return this.devices;
		}
	}

	public string ProjectName
	{
		get
		{
			return this.projectName;
		}
		// The setter stores the value as given, without validation.
		set
		{
			this.projectName = value;
		}
	}
}
