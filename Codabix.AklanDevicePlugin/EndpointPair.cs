/*
 * Groups two endpoint entities, one for receiving and one for transmitting; AklanDeviceChannel
 * exposes the pair as Endpoints.
 */
using Codabix.AklanDevicePlugin;
using Codabix.Collections;
using Codabix.EntityModel;

[CodabixEntity(Name = "Endpoints", KeyType = CodabixEntityKeyType.Composite, Description = "Defines information used for receive and transmit operations.")]
internal sealed class EndpointPair : CodabixEntityObject
{
    /// <summary>
    /// Both endpoints are read under their Constants property names rather than through nameof.
    /// </summary>
    [CodabixEntity(Name = "Receive", DefaultValue = "", Description = "The information used for receive operations.", Order = 10)]
    public EndpointMessage? Receive => GetValue<EndpointMessage>(Constants.ReceivePropertyName);

    [CodabixEntity(Name = "Transmit", DefaultValue = "", Description = "The information used for transmit operations.", Order = 20)]
    public EndpointMessage? Transmit => GetValue<EndpointMessage>(Constants.TransmitPropertyName);
}
