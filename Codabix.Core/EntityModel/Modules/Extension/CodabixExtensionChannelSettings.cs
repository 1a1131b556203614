namespace Codabix.EntityModel.Modules.Extension
{
    /// <summary>
    /// Represents the settings of an extension channel.
    /// </summary>
    [CodabixEntity(Name = "Settings", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different settings which apply to an extension channel.")]
    public class CodabixExtensionChannelSettings : CodabixModuleChannelSettings
    {
    }
}
