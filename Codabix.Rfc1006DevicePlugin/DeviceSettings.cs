/*
 * Exposes the channel's connection settings: partner address, TCP port, local and remote TSAP, and
 * whether the channel runs as client or server. Each property reads its stored value by name, and
 * the attribute supplies the default, description and display order.
 */
#pragma warning disable 1591

#nullable disable

using System.ComponentModel;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Rfc1006DevicePlugin;

internal sealed class DeviceSettings : CodabixDeviceChannelSettings
{
    [CodabixEntity(DefaultValue = "", Description = "IP address/hostname of the partner.", Order = 10)]
    public string Address => GetValue<string>(nameof(Address));

    [CodabixEntity(DefaultValue = "102", Description = "The TCP port.", Order = 15)]
    public int Port => GetValue<int>(nameof(Port));

    [CodabixEntity(DefaultValue = "", Description = "Local TSAP.", Order = 20)]
    public string LocalTSAP => GetValue<string>(nameof(LocalTSAP));

    [CodabixEntity(DefaultValue = "", Description = "Remote TSAP.", Order = 30)]
    public string RemoteTSAP => GetValue<string>(nameof(RemoteTSAP));

    /// <summary>
    /// Both the attribute and the call pass Client, so an unset mode reads as client.
    /// </summary>
    [CodabixEntity(DefaultValue = Rfc1006DeviceChannelMode.Client, Description = "Specifies the mode to operate.", Order = 40)]
    public Rfc1006DeviceChannelMode Mode => GetValue(nameof(Mode), Rfc1006DeviceChannelMode.Client);
}
