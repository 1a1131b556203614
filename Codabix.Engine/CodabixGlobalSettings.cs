using Codabix;

/// <summary>
/// Global values of this Codabix build that are written into backups.
/// </summary>
internal static class CodabixGlobalSettings
{
    /// <summary>
    /// The published version of the engine (recorded in a backup's data index as its creation engine version).
    /// </summary>
    public static string PublishVersion => CodabixAssemblyInfo.InformationalVersion;
}
