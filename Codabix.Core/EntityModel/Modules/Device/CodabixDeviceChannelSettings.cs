namespace Codabix.EntityModel.Modules.Device
{
    /// <summary>
    /// Represents the settings of a device channel.
    /// </summary>
    [CodabixEntity(Name = "Settings", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different settings which apply to a device channel.")]
    public class CodabixDeviceChannelSettings : CodabixModuleChannelSettings
    {
    }
}
