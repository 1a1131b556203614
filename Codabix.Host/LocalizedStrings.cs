/// <summary>
/// The host library's user-facing messages.
/// </summary>
internal static class LocalizedStrings
{
    public const string CodabixApplicationSettingsEffectiveProjectDirectoryUndefined =
        "No project directory is selected: select one, or give it with --project-directory=<directory>.";
}
