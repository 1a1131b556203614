namespace Lorvirix.Licensing;

/// <summary>
/// Names used to locate the licensing files.
/// </summary>
internal static class _Licensing_Resources
{
    /// <summary>The folder (under the common program files on Windows) of an OEM product's settings.</summary>
    internal const string OemSettingsFolderName = "Codabix";

    /// <summary>The folder (under the common program files on Windows) of a Lorvirix product's settings.</summary>
    internal const string LorvirixSettingsFolderName = "Lorvirix";

    /// <summary>The environment variable of the 64-bit common program files folder, read by a 32-bit process.</summary>
    internal const string ProgramFilesEnvironmentVariable = "CommonProgramW6432";

    /// <summary>The folder, inside the settings folder, that holds the license files.</summary>
    internal const string LicensesFileParentFolderName = "Licenses";

    /// <summary>The root of the settings folders on Linux (and other non-Windows systems).</summary>
    internal const string ExpectedEmainLinuxLorvirixRoot = "/var/lib";

    /// <summary>The extension of a license file.</summary>
    internal const string LicensesExtensionJson = ".json";

    /// <summary>The extension of a file that records the first usage of a license code.</summary>
    internal const string UsageExtension = ".usage";
}
