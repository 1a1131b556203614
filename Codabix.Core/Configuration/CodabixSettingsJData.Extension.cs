namespace Codabix.Configuration;

public partial class CodabixSettingsJData
{
    /// <summary>
    /// The file extension of a settings file in JSON form (a plugin's "&lt;AssemblyName&gt;.Settings.json").
    /// </summary>
    public const string DefaultFileExtension = ".json";
}
