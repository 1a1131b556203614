/*
 * Store file inside a StoreDirectoryEntry, tied to a data block, passing all of its arguments to
 * ProjectStoreBase.
 */
using IPS7Lnk.Advanced.ProjectModel;

internal sealed class ProjectStoreFile : ProjectStoreBase
{
	public ProjectStoreFile(StoreDirectoryEntry directory, string name, PlcProjectFormat format, ProgramDataBlock block) : base(directory, name, format, block)
	{
	}
}
