/*
 * Binds a DataTableFileBase to one storage entry and one format under a fixed resource name.
 */
using IPS7Lnk.Advanced.ProjectModel;

internal sealed class NamedProjectFormat : DataTableFileBase
{
	public NamedProjectFormat(StoreDirectoryEntry storage, PlcProjectFormat format)
		: base(storage, ResourceStrings.caa(-1055693843), format)
	{
	}
}
