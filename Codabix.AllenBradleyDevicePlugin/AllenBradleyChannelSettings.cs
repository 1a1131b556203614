/*
 * Channel settings read from the entity model with declared defaults: address, device type, CIP
 * path, operation timeout and the connection-check flag. ChannelSettingsSnapshot copies them once
 * into readonly fields, so a worker uses fixed values while the live settings can change.
 */
using Codabix.AllenBradleyDevicePlugin;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using System;
using System.IO;

internal sealed partial class AllenBradleyChannelSettings : CodabixDeviceChannelSettings
{
    [CodabixEntity(DefaultValue = "127.0.0.1", Description = "The IP address of the Allen-Bradley device.", Order = 10)]
    public string Address => GetValue<string>(nameof(Address), null);

    [CodabixEntity(DisplayName = "Device Type", DefaultValue = DeviceChannelDeviceType.Logix, Description = "The type of the Allen-Bradley device to communicate with.", Order = 20)]
    public DeviceChannelDeviceType DeviceType => GetValue(nameof(DeviceType), DeviceChannelDeviceType.Logix);

    /// <summary>
    /// ConnectionStringBuilder rejects an empty CIP path for Logix and a non-empty one for
    /// Micro800, so this default suits only the Logix type.
    /// </summary>
    [CodabixEntity(DisplayName = "CIP Path", DefaultValue = "1,0", Description = "CIP path to PLC CPU (port type and slot)", Order = 30)]
    public string CipPath => GetValue<string>(nameof(CipPath), null);

    [CodabixEntity(DisplayName = "Operation Timeout", DefaultValue = 5000, Description = "Timeout for operations like reading or writing values.", Order = 40)]
    public int OperationTimeout => GetValue<int>(nameof(OperationTimeout));

    [CodabixEntity(DisplayName = "Check Connection", DefaultValue = false, Description = "Specifies whether to check if the TCP connection to the PLC is successful.", Order = 50)]
    public bool CheckConnection => GetValue<bool>(nameof(CheckConnection));

    public sealed partial class ChannelSettingsSnapshot
    {
        private readonly string address;
        private readonly DeviceChannelDeviceType deviceType;
        private readonly string cipPath;
        private readonly int operationTimeout;
        private readonly bool checkConnection;

        /// <summary>
        /// The worker calls Load and then builds the snapshot while holding the entity read lock,
        /// so all five values come from one consistent state.
        /// </summary>
        internal ChannelSettingsSnapshot(AllenBradleyChannelSettings settings)
        {
            address = settings.Address;
            deviceType = settings.DeviceType;
            cipPath = settings.CipPath;
            // The stored timeout is the result of GetCipTimeout, not the raw OperationTimeout
            // setting.
            operationTimeout = GetCipTimeout(settings.OperationTimeout);
            checkConnection = settings.CheckConnection;
        }
    }
}
