/*
 * Runs an S7 device channel whose start and stop are tied to a plugin license volume. StartCore
 * asks the plugin's license manager for one unit and records whether that worked, then starts the
 * base channel. The base channel builds its worker through CreateChannelWorker, which reads the
 * recorded outcome. StopCore hands the unit back after a successful stop.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.IO;
using Codabix.Plugin;
using IPS7Lnk.Advanced;
using System;

namespace Codabix.S7DevicePlugin
{
    internal sealed partial class S7DeviceChannel : CodabixBasicDeviceChannel<S7ChannelSettings, S7Variable, (PlcDeviceConnection, S7DeviceChannelDateTimeInterpretation)>
    {
        /// <summary>
        /// Number of volume units requested on start and given back on stop or on a failed start.
        /// </summary>
        private const long MULTIUNIT_RESOURCE_UNIT_TO_RESERVE = 1;

        private ICodabixNodeService nodeService;
        private ICodabixNode node;
        private OpenWizardMenuAction openWizardMenuAction;
        private SettingsDownloadAction settingsDownloadAction;
        private DeviceContextMenuAction deviceContextMenuAction;
        private string settingsFileName;
        private ReadOnlyMemory<byte>? settingsFileContent;
        private CodabixFileWatcherFile watchedFile;
        private bool isFirstBinding;

        /// <summary>
        /// The binding event handlers are attached once per channel instance, and isFirstBinding
        /// starts out true.
        /// </summary>
        public S7DeviceChannel(Guid id) : base(id)
        {
            this.isFirstBinding = true;
            this.Binding.Bound += this.OnBound;
            this.Binding.Unbound += this.OnUnbound;
        }

        private ICodabixPluginLicenseVolumeResourceManager PluginLicenseResourceManager { get; set; }

        private bool IsLicenseAcquiringSucceded { get; set; }

        private long PluginLicenseUnitResourceId { get; set; }

        [CodabixEntityType(typeof(S7DeviceChannelSettings))]
        public override CodabixModuleChannelSettings Settings => base.Settings;

        public S7DeviceChannelSettings S7Settings => (S7DeviceChannelSettings) this.Settings;

        protected override CodabixBasicChannelWorker<S7ChannelSettings, S7Variable, (PlcDeviceConnection, S7DeviceChannelDateTimeInterpretation)>
            CreateChannelWorker()
        {
            // The recorded outcome must be set before the worker is created, which StartCore does
            // before calling base.StartCore. On success the worker gets null; otherwise it gets
            // the value StartCore stored in PluginLicenseUnitResourceId.
            long? reservedUnits = this.IsLicenseAcquiringSucceded ? null : this.PluginLicenseUnitResourceId;
            return new S7ChannelWorker(this, reservedUnits);
        }

        protected override bool StartCore()
        {
            ICodabixPluginLicenseVolumeResourceManager pluginLicenseUnitResourceManager = S7Plugin.GetInstance().GetLicenseVolumeResourceManager();
            (long unitResourceId, long reservedUnits) = pluginLicenseUnitResourceManager.TryAcquireVolumeResource(MULTIUNIT_RESOURCE_UNIT_TO_RESERVE);
            // Success is judged only by a positive resource id, so an id of 0 or below counts as
            // not acquired.
            bool plgLicenseUnitsAreAquired = unitResourceId > 0;

            this.IsLicenseAcquiringSucceded = plgLicenseUnitsAreAquired;
            this.PluginLicenseResourceManager = pluginLicenseUnitResourceManager;
            this.PluginLicenseUnitResourceId = reservedUnits;
            bool result = base.StartCore();

            // A unit acquired for a channel that then fails to start is released at once, so it is
            // not held by a channel that is not running.
            if(this.IsLicenseAcquiringSucceded && result == false)
                pluginLicenseUnitResourceManager.ReleaseVolumeResource(MULTIUNIT_RESOURCE_UNIT_TO_RESERVE);
            return result;
        }

        protected override bool StopCore()
        {
            bool result = base.StopCore();
            // Release happens only when a unit was acquired and the stop succeeded, so a failed
            // stop keeps the unit.
            if(this.IsLicenseAcquiringSucceded && result)
                this.PluginLicenseResourceManager.ReleaseVolumeResource(MULTIUNIT_RESOURCE_UNIT_TO_RESERVE);
            return result;
        }
    }
}
