/*
 * Marks this class as the host's plugin, names MqttClientDevice as its one entity type, and stores
 * the started instance in a static property so other code in the assembly can reach it.
 */
using System.Reflection;
using Codabix.EntityModel;
using Codabix.EntityModel.Defenition;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;

namespace Codabix.Mqtt.ClientDevicePlugin
{
    [CodabixPlugin("c2aaf962-4a72-4e24-96a1-5a7a218d0de2")]
    public class DevicePlugin : CodabixPlugin, ICodabixDeviceProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
    {
        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            yield return typeof(MqttClientDevice);
        }

        internal static DevicePlugin Instance { get; private set; } = null!;

        protected override void StartCore()
        {
            // Instance is set only here, so reading it before the host calls StartCore yields null
            // despite the null! initializer.
            Instance = this;
            base.StartCore();
        }

    }
}
