using System.Collections.Generic;
using Codabix.EntityModel.Modules.Device;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel;
using Codabix.Plugin;

namespace Codabix.Rfc1006DevicePlugin
{
    [CodabixPlugin("09624ab6-b7aa-410b-a9d8-564f1909a7d9")]
    public class Rfc1006Plugin : CodabixPlugin, ICodabixDeviceProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
    {
        private static Rfc1006Plugin _instance;

        internal static Rfc1006Plugin Instance => _instance;

        public Rfc1006Plugin(ICodabixPluginHost host)
            : base(host)
        {
        }

        /// <summary>
        /// Retrieves all entity types contained in this plugin.
        /// </summary>
        /// <returns>An enumeration of Type objects representing the entity types defined in the plugin.</returns>
        IEnumerable<System.Type> ICodabixEntityTypeProvider.GetTypes()
        {
            yield return typeof(Rfc1006Device);
        }

        protected override void StartCore()
        {
            _instance = this;
            base.StartCore();
        }
    }
}
