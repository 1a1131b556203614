/*
 * Builds an EncodedProject only when the given store is a ProjectStoreImpl; any other store gets
 * null, which lets PlcProject.Create move on to its next factory.
 */
using System.Diagnostics;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class DefaultProjectFactory : IPlcProjectFactory
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static DefaultProjectFactory instance;

	private DefaultProjectFactory()
	{
	}

	public PlcProject Create(IPlcProjectStore store)
	{
		ProjectStoreImpl plcProjectStore = store as ProjectStoreImpl;
		if (plcProjectStore != null)
		{
			return new EncodedProject(plcProjectStore);
		}
		return null;
	}
}
