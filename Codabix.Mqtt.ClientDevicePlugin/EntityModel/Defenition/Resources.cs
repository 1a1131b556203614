// The plugin's resource texts and the lookup of its obfuscated setting keys (the first commit names these classes; their resx and tables are missing).
namespace Codabix.EntityModel.Defenition { }
namespace Codabix.EntityModel.Modules.Device.Types { }
namespace Codabix.UniversalProperties { }
namespace Codabix.Configuration.Networking { }

namespace Codabix.NodeConfiguration
{
    internal static class CodabixConfigurationConst
    {
        public const string DEVICE = "Settings";
        public const string DEVICE__CHANNELS = "Application";
    }
}

internal static class Resources
{
    public const string Channel_Starting = "Starting the MQTT channel...";
    public const string Channel_Started = "The MQTT channel is started.";
    public const string Channel_Stopping = "Stopping the MQTT channel...";
    public const string Channel_Stopped = "The MQTT channel is stopped.";
    public const string Channel_StartingBuffer = "Connecting to the MQTT broker...";
    public const string Channel_StartedBuffer = "Connected to the MQTT broker.";
    public const string Channel_StoppingBuffer = "Disconnecting from the MQTT broker...";
    public const string Channel_BufferConnectionLost = "The connection to the MQTT broker was lost.";
    public const string Channel_LicenseVolumeExceeded = "The licence volume ({0}) is exceeded: the channel does not connect.";
}

internal static class CodabixResources
{
    internal static class Strings
    {
        internal static class Transport { }

        internal static class Application { }
    }
}

internal static class CodabixMqttClientDeviceResources { }

internal static class StringLookup
{
    public static string Get(int id) => GetString(id);

    public static string GetString(int id) => id switch
    {
        1486697515 => "Topics",
        1486696857 => "UseTls",
        1486696874 => "AutoAcceptUntrustedCertificates",
        1486696900 => "IgnoreCertificateChainErrors",
        1486696931 => "IgnoreCertificateRevocationErrors",
        _ => throw new ArgumentOutOfRangeException(nameof(id)),
    };
}
