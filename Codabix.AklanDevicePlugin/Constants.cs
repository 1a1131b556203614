using System;
using Codabix;

namespace Codabix.AklanDevicePlugin;

internal static class Constants
{
    public const String EndpointsPropertyName = "Endpoints";
    public const String ReceivePropertyName = "Receive";
    public const String TransmitPropertyName = "Transmit";

    /// <summary>The licence option naming when the plugin's licence volume is reloaded (none for an evaluation licence).</summary>
    public const String LicenseVolumeReloadAtParameterName = "LicenseVolumeReloadAt";

    public const String BuildDateFormat = "yyyy-MM-ddTHH:mm:ss.fffffffZ";

    /// <summary>The node a channel shows beside its name: the buffer of the last received message.</summary>
    public static readonly CodabixNodePath CommunicationNodePath = (CodabixNodePath)"Endpoints/Receive/Buffer";
}

internal enum AklanTransmitQueueType
{
    MemoryQueue = 0,
    DirectoryQueue = 1,
}
