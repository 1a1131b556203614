using System;
using System.Threading.Tasks;
using Codabix.NodeConfiguration.ContextMenu;
using IPS7Lnk.Advanced;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// The context menu action of a channel that imports the devices of an S7 project (an activation file or a project archive).
    /// </summary>
    internal sealed class DeviceContextMenuAction : CodabixContextMenuAction
    {
        private readonly ICodabixNodeService editService;
        private readonly S7DeviceChannel channel;

        public DeviceContextMenuAction(ICodabixNodeService editService, S7DeviceChannel channel)
            : base("Import S7 Project")
        {
            this.editService = editService;
            this.channel = channel;
        }

        public override Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node)
        {
            return Task.FromResult<CodabixContextMenuResult>(new PlcProjectImportWizard(this.editService, this.channel));
        }

        /// <summary>
        /// A device of an S7 project that can be made into the settings of a channel.
        /// </summary>
        internal interface IDeviceSettingsSource
        {
            string Name { get; }

            S7PluginDeviceChannelSettings CreateLegacyChannelSettings();
        }

        /// <summary>
        /// The settings of a device of an activation file.
        /// </summary>
        internal sealed class NamedSettings : IDeviceSettingsSource
        {
            private readonly S7PluginXSettings settings;

            public NamedSettings(string name, S7PluginXSettings settings)
            {
                this.Name = name;
                this.settings = settings;
            }

            public string Name { get; }

            public S7PluginDeviceChannelSettings CreateLegacyChannelSettings() => this.settings.Channel;
        }

        /// <summary>
        /// A device of a loaded S7 project: its end point and type become the channel's settings.
        /// </summary>
        internal sealed class DeviceSettingsProvider : IDeviceSettingsSource
        {
            private readonly IPlcDevice device;

            public DeviceSettingsProvider(IPlcDevice device)
            {
                this.device = device;
            }

            public string Name => this.device.Name;

            public S7PluginDeviceChannelSettings CreateLegacyChannelSettings()
            {
                var result = new S7PluginDeviceChannelSettings();
                if (this.device is SimaticDevice simaticDevice)
                {
                    result.Settings.ChannelType = (S7DeviceChannelChannelType)simaticDevice.ChannelType;
                    result.Settings.DeviceType = simaticDevice.Type switch
                    {
                        SimaticDeviceType.Logo => S7DeviceChannelDeviceType.Logo,
                        SimaticDeviceType.S7200 => S7DeviceChannelDeviceType.S7200,
                        SimaticDeviceType.S71200 => S7DeviceChannelDeviceType.S71200,
                        SimaticDeviceType.S71500 => S7DeviceChannelDeviceType.S71500,
                        SimaticDeviceType.S7400 => S7DeviceChannelDeviceType.S7400,
                        _ => S7DeviceChannelDeviceType.S7300,
                    };
                    result.Settings.SolveSiemensPduBug = (simaticDevice.Options & SimaticDeviceOptions.SolvePduIssue) == SimaticDeviceOptions.SolvePduIssue;
                }
                if (this.device.EndPoint is IPDeviceEndPoint endPoint)
                {
                    result.Settings.Address = endPoint.Address;
                    result.Settings.Rack = endPoint.Rack;
                    result.Settings.Slot = endPoint.Slot;
                }
                return result;
            }
        }
    }
}
