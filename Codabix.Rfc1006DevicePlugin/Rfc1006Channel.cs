/*
 * Runs a device channel that, on start, tries to take one unit of the plugin's license volume and
 * starts a ModuleChannelNodes for the binding's node service. On stop it stops and drops the
 * nodes, gives back the unit if one was taken, reports status 100 and calls base.StopCore.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;
using Codabix.Plugin;
using System.Diagnostics;

namespace Codabix.Rfc1006DevicePlugin
{
    sealed class Rfc1006Channel : CodabixDeviceChannel
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ModuleChannelNodes nodes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ICodabixPluginLicenseVolumeResourceManager licenseManager;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool volumeAcquired;

        [CodabixEntityType(typeof(DeviceSettings))]
        public override EntityModel.Modules.CodabixModuleChannelSettings Settings => base.Settings;

        [CodabixEntity(Order = 100)]
        public v Nodes => GetValue<v>(StringTable.eg(1046594947), null);

        /// <summary>
        /// Returns false before touching the license or nodes when base.StartCore fails or the
        /// binding has no service.
        /// </summary>
        protected override bool StartCore()
        {
            if (!base.StartCore())
            {
                return false;
            }

            var service = Binding.Service;

            if (service == null)
            {
                return false;
            }

            Status.Update(0, StringTable.eg(1046594959));

            licenseManager = Rfc1006Plugin.Instance.GetLicenseVolumeResourceManager();

            var (acquired, available) = licenseManager.TryAcquireVolumeResource(1);

            // Any positive count means the unit was taken, and only then is it released in
            // StopCore.
            volumeAcquired = acquired > 0;

            // No limit is passed when a unit was acquired; otherwise the available count from the
            // license manager goes to the nodes.
            nodes = new ModuleChannelNodes(service.NodeService, this, volumeAcquired ? null : available);
            nodes.Start();

            return true;
        }

        protected override bool StopCore()
        {
            // Requires a completed StartCore, because nodes and licenseManager are only set there.
            nodes.Stop();
            nodes = null;

            if (volumeAcquired)
            {
                licenseManager.ReleaseVolumeResource(1);
            }

            Status.Update(100, StringTable.eg(1046595046));

            base.StopCore();

            return true;
        }
    }
}
