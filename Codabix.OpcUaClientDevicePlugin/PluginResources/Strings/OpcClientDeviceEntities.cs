using Codabix.EntityModel;
using Codabix.Plugin;

namespace Codabix.PluginResources.Strings
{
    // The resources the settings entities name (no localized texts ship with the plugin).
    internal static class Settings
    {
    }
}

namespace Codabix.OpcUa.ClientDevicePlugin
{
    // The operations the worker's queue holds.
    internal enum OperationKind
    {
        ReadValues,
        WriteValues,
        SubscriptionCreated,
        SubscriptionRemoved,
        ExecuteCommand,
    }

    // The nodes of an event's data (an event data holds further event data below it).
    [CodabixEntity(KeyType = CodabixEntityKeyType.Name)]
    public class OpcClientDeviceEventDataCollection : CodabixEntityObjectCollection<OpcClientDeviceEventData>
    {
    }
}

// The same resources under the names the other settings entities use.
internal static class OpcConnectSettings
{
}

internal interface IOpcClientDeviceChannelResources
{
}

internal interface IOpcClientDeviceSettingsResources
{
}

// The channel's variables (the nodes read and written through the OPC UA server).
internal sealed class OpcClientDeviceChannelVariables : CodabixBasicModuleVariableCollection<EntityTypeModuleVariable>
{
}

// The channel's "Alarms + Events": the event subscriptions.
[CodabixEntity(Name = "Alarms + Events", KeyType = CodabixEntityKeyType.Name)]
internal sealed class OpcClientDeviceChannelEvents : CodabixEntityObjectCollection<EventSubscriptionNode>
{
}

// Two values of a sequence, taken together.
internal readonly record struct Pair<TFirst, TSecond>(TFirst First, TSecond Second);

namespace Codabix.OpcUa.ClientDevicePlugin
{
    // The texts the entities throw with.
    internal sealed class CodabixEntityResources
    {
        public static readonly CodabixEntityResources Instance = new CodabixEntityResources();

        public string ErrorCertificateMissing => "The login certificate is missing.";

        public string NodeNoWorker => "The channel is not started.";
    }
}
