/*
 * A DataTableFileBase with a fixed, resource-defined name inside a DirectoryProjectStore.
 */
using IPS7Lnk.Advanced.ProjectModel;

internal sealed class ProjectModelDirectory : DataTableFileBase
{
	public ProjectModelDirectory(DirectoryProjectStore owningStore, PlcProjectFormat format)
		: base(owningStore, ResourceStrings.Get(-1055693843), format)
	{
	}
}
