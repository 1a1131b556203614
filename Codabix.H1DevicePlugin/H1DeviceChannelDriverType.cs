/*
 * Lists the driver types offered for a channel; the Codabix annotations give the type and each
 * member a name, a display name and an optional description.
 */
using Codabix.Plugin.Services.Annotations;

namespace Codabix.H1DevicePlugin
{
    [CodabixType(Name = "H1DriverType", DisplayName = "H1 Driver Type", Description = "Defines the different driver types supported.")]
    enum H1DeviceChannelDriverType
    {
        [CodabixTypeValue(Name = "PCap", DisplayName = "WinPcap")]
        Pcap,
        [CodabixTypeValue(Name = "Ndis", DisplayName = "NDIS", Description = "A-PLC")]
        Ndis,
    }
}
