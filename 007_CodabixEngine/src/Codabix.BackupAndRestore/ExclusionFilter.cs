using Codabix.Engine.Backup;

internal sealed class ExclusionFilter
	: IBackupEntrySource
{
	private readonly ZipBackupWriter context;

	public ExclusionFilter(ZipBackupWriter context)
	{
		this.context = context;
	}
}
