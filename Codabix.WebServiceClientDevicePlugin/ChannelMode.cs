/*
 * Defines the two channel modes, SOAP and REST, as Codabix enum values, each with a display name.
 */
namespace Codabix.WebServiceClientDevicePlugin
{
    [CodabixType(Name = "WebServiceChannelMode", DisplayName = "WebService Channel Mode")]
    enum ChannelMode
    {
        [CodabixTypeValue(Name = "SOAP", DisplayName = "SOAP")]
        Soap = 0,

        [CodabixTypeValue(Name = "REST", DisplayName = "REST")]
        Rest = 1
    }
}
