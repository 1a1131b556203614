namespace Codabix.EntityModel.Modules.Exchange
{
    /// <summary>
    /// Represents the settings of an exchange channel.
    /// </summary>
    [CodabixEntity(Name = "Settings", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different settings which apply to an exchange channel.")]
    public class CodabixExchangeChannelSettings : CodabixModuleChannelSettings
    {
    }
}
