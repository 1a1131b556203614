using Codabix.Engine.Backup;

internal sealed class ExclusionFilter
	: IBackupEntrySource
{
	private readonly ZipBackupWriter context;

	public ExclusionFilter(ZipBackupWriter context)
	{
		this.context = context;
	}

	/// <summary>
	/// Creates the archive entry of the project file at <paramref name="entryPath"/> and returns the stream its content is written to.
	/// </summary>
	public System.IO.Stream OpenEntryStream(string[] entryPath) => context.CreateFileEntryStream(entryPath);
}
