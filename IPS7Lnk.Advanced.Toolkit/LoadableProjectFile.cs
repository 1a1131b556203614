/*
 * Base for project files whose content is a ConfigDocument. The sealed LoadCore tries to read the
 * document and calls OnContentLoaded only when the read succeeds, so subclasses never see a failed
 * read.
 */
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

internal abstract partial class LoadableProjectFile : PlcProjectStoreFile
{
	protected abstract void OnContentLoaded(ConfigDocument document);

	protected LoadableProjectFile(PlcProjectStorage projectStorage, PlcProjectFormat format)
		: base(projectStorage, format)
	{
	}

	protected LoadableProjectFile(PlcProjectStoreDirectory owningDirectory, string fileName, PlcProjectFormat format)
		: base(owningDirectory, fileName, format)
	{
	}

	protected sealed override void LoadCore()
	{
		if (TryReadDocument(out ConfigDocument document))
		{
			OnContentLoaded(document);
		}
	}
}
