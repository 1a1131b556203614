using Codabix.Configuration;
using Lorvirix;

internal sealed class ProjectSettingsRecord : ScanItem
{
	private readonly CodabixProjectSettings settings;
	private readonly bool enabled;

	public ProjectSettingsRecord(CodabixProjectSettings settings, bool enabled)
	{
		Guard.DenyNull(settings, "", false);
		this.settings = settings;
		this.enabled = enabled;
	}

	public CodabixProjectSettings GetProjectSettings() => settings;

	/// <summary>Whether the settings come with their password security key (the project's <c>project.cbxkeys</c>).</summary>
	public bool IsProjectCreation() => enabled;
}
