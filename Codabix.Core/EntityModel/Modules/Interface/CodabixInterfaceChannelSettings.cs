namespace Codabix.EntityModel.Modules.Interface
{
    /// <summary>
    /// Represents the settings of an interface channel.
    /// </summary>
    [CodabixEntity(Name = "Settings", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different settings which apply to an interface channel.")]
    public class CodabixInterfaceChannelSettings : CodabixModuleChannelSettings
    {
    }
}
