/*
 * Registers the plugin with the Codabix host and offers AllenBradleyDevice as its only entity
 * type. The started instance is kept in a static field so other code can reach it through
 * GetInstance.
 */
using System;
using System.Collections.Generic;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;

namespace Codabix.AllenBradleyDevicePlugin
{
    /// <summary>
    /// Defines the Plugin Provider. This is identified as the device logix plugin.
    /// </summary>
    [CodabixPlugin("df0dd32b-8b52-4c8d-8b90-5abf77794a9d")]
    public class Plugin : CodabixPlugin, ICodabixDeviceProvider
    {
        private static Plugin? instance;

        public Plugin(ICodabixPluginHost host)
            : base(host)
        {
        }

        internal static Plugin GetInstance()
        {
            // The null-forgiving operator only silences the compiler, so this returns null until
            // StartCore has run.
            return instance!;
        }

        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            yield return typeof(AllenBradleyDevice);
        }

        protected override void StartCore()
        {
            // Assigned before base.StartCore, so the instance is already reachable while the base
            // start runs.
            instance = this;
            base.StartCore();
        }
    }
}
