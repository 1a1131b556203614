using System.Diagnostics;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class ProjectFactory : IPlcProjectFactory
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static ProjectFactory instance;

    private ProjectFactory()
    {
    }

    public PlcProject Create(IPlcProjectStore store)
    {
        IPlcProjectDataStore dataStore = store as IPlcProjectDataStore;

        if (dataStore != null)
        {
            return new StoredPlcProject(dataStore);
        }
        return null;
    }
}
