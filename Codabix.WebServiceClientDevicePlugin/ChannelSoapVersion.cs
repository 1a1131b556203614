/*
 * Defines the SOAP versions 1.1 and 1.2 as Codabix enum values, each with a display name shown to
 * users.
 */
namespace Codabix.WebServiceClientDevicePlugin
{
    [CodabixType(Name = "WebServiceSoapVersion", DisplayName = "WebService SOAP Version")]
    enum ChannelSoapVersion
    {
        [CodabixTypeValue(Name = "SOAP11", DisplayName = "SOAP 1.1")]
        Soap11 = 0,

        [CodabixTypeValue(Name = "SOAP12", DisplayName = "SOAP 1.2")]
        Soap12 = 1
    }
}
