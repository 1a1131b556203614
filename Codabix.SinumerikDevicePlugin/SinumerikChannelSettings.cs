/*
 * Connection settings for a SINUMERIK channel, held as entity values: address, NCK MPI address,
 * device type and simulation flag. The attributes supply defaults, display names, descriptions and
 * the order in the editor.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.SinumerikDevicePlugin;
using System;
using Lorvirix;

internal sealed partial class SinumerikChannelSettings : CodabixDeviceChannelSettings
{
    [CodabixEntity(DefaultValue = "0.0.0.0", Description = "The IP address or DNS name of the SINUMERIK device.", Order = 10)]
    public string Address
    {
        get => GetValue<string>("Address", null!)!;
        set
        {
            // Null or empty input is rejected before anything is stored.
            Guard.DenyNullOrEmpty(value);
            SetValue<string>("Address", value);
        }
    }

    /// <summary>
    /// Shares Order 10 with Address.
    /// </summary>
    [CodabixEntity(DisplayName = "NCK MPI Address", DefaultValue = 13, Description = "The MPI address of the SINUMERIK device.", Order = 10)]
    public int NckMpiAddress
    {
        get => GetValue<int>("NckMpiAddress");
        set => SetValue<int>("NckMpiAddress", value);
    }

    [CodabixEntity(DisplayName = "Device Type", DefaultValue = DeviceChannelDeviceType.SolutionLine, Description = "The type of device to communicate with.", Order = 20)]
    public DeviceChannelDeviceType DeviceType
    {
        get => GetValue<DeviceChannelDeviceType>("DeviceType", DeviceChannelDeviceType.SolutionLine);
        set => SetValue<DeviceChannelDeviceType>("DeviceType", value);
    }

    [CodabixEntity(DisplayName = "Is Simulation", DefaultValue = false, Description = "If data should only be simulated and not be read or written from a physical device.", Order = 30)]
    public bool IsSimulation
    {
        get => GetValue<bool>("IsSimulation");
        set => SetValue<bool>("IsSimulation", value);
    }
}
