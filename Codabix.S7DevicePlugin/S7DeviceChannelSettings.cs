/*
 * Holds the connection settings of an S7 device channel as entity properties. Each property reads
 * and writes its value through GetValue and SetValue, keyed by its own property name. The
 * CodabixEntity attribute supplies the display name, description, default value and order. Only
 * Address, Rack and Slot check their input before storing it; the enum, flag and timeout
 * properties store whatever they are given.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.EntityModel.Primitives;
using Codabix.S7DevicePlugin;
using Lorvirix;

#nullable enable

internal sealed class S7DeviceChannelSettings : CodabixDeviceChannelSettings
{
    #region Shadow Properties

    [CodabixEntity(DefaultValue = "0.0.0.0", Description = "The IP address or DNS name of the S7 device.", Order = 10)]
    public string Address
    {
        // nameof yields the string "Address" as the storage key, so renaming a property changes
        // the key its value is stored under.
        get => GetValue(nameof(Address), default(string))!;
        set
        {
            // DenyNullOrEmpty is called before SetValue, so any exception it raises leaves the
            // stored address unchanged.
            value.DenyNullOrEmpty();
            SetValue(nameof(Address), value);
        }
    }

    [CodabixEntity(DisplayName = "Rack", DefaultValue = 0, Description = "The rack number of the device to communicate with.", Order = 20)]
    public int Rack
    {
        get => GetValue(nameof(Rack), 0);
        set
        {
            // The bounds 0 to 65535 span the range of an unsigned 16-bit number. As with Address,
            // the check precedes SetValue.
            value.DenyOutOfRange(0, 65535);
            SetValue(nameof(Rack), value);
        }
    }

    [CodabixEntity(DisplayName = "Slot", DefaultValue = 2, Description = "The slot number of the device to communicate with.", Order = 30)]
    public int Slot
    {
        get => GetValue(nameof(Slot), 0);
        set
        {
            // Same 0 to 65535 bounds as Rack, checked before the value is stored.
            value.DenyOutOfRange(0, 65535);
            SetValue(nameof(Slot), value);
        }
    }

    [CodabixEntity(DefaultValue = S7DeviceChannelDeviceType.S7300, DisplayName = "Device Type", Description = "The type of device to communicate with.", Order = 40)]
    public S7DeviceChannelDeviceType DeviceType
    {
        get => GetValue(nameof(DeviceType), S7DeviceChannelDeviceType.Logo);
        set => SetValue(nameof(DeviceType), value);
    }

    [CodabixEntity(DefaultValue = S7DeviceChannelChannelType.OperationPanel, DisplayName = "Channel Type", Description = "The type of channel to use to communicate with the S7.", Order = 50)]
    public S7DeviceChannelChannelType ChannelType
    {
        get => GetValue(nameof(ChannelType), S7DeviceChannelChannelType.Default);
        set => SetValue(nameof(ChannelType), value);
    }

    /// <summary>
    /// Order 55 sorts this property between Channel Type (50) and Solve Siemens PDU Bug (60)
    /// without renumbering the others.
    /// </summary>
    [CodabixEntity(DefaultValue = S7DeviceChannelDateTimeInterpretation.Utc, DisplayName = "DateTime Interpretation", Description = "The time zone interpretation of DateTime values.", Order = 55)]
    public S7DeviceChannelDateTimeInterpretation DateTimeInterpretation
    {
        get => GetValue(nameof(DateTimeInterpretation), S7DeviceChannelDateTimeInterpretation.Utc);
        set => SetValue(nameof(DateTimeInterpretation), value);
    }

    [CodabixEntity(DefaultValue = false, DisplayName = "Solve Siemens PDU Bug", Description = "If a workaround for the Siemens PDU bug should be applied.", Order = 60)]
    public bool SolveSiemensPduBug
    {
        get => GetValue(nameof(SolveSiemensPduBug), false);
        set => SetValue(nameof(SolveSiemensPduBug), value);
    }

    /// <summary>
    /// The timeouts have no range check. The attribute default of 5000 means 5000 ms, five seconds,
    /// per the description.
    /// </summary>
    [CodabixEntity(DefaultValue = 5000, DisplayName = "Connect Timeout", Description = "The time in milliseconds to wait for the connection to connect.", Order = 70)]
    public int ConnectTimeout
    {
        get => GetValue(nameof(ConnectTimeout), 0);
        set => SetValue(nameof(ConnectTimeout), value);
    }

    [CodabixEntity(DefaultValue = 5000, DisplayName = "Transmit Timeout", Description = "The time in milliseconds to wait for the connection to transmit.", Order = 80)]
    public int TransmitTimeout
    {
        get => GetValue(nameof(TransmitTimeout), 0);
        set => SetValue(nameof(TransmitTimeout), value);
    }

    [CodabixEntity(DefaultValue = 5000, DisplayName = "Receive Timeout", Description = "The time in milliseconds to wait for the connection to receive.", Order = 90)]
    public int ReceiveTimeout
    {
        get => GetValue(nameof(ReceiveTimeout), 0);
        set => SetValue(nameof(ReceiveTimeout), value);
    }

    /// <summary>
    /// Stored as a plain flag like SolveSiemensPduBug, with false passed to GetValue and set as the
    /// attribute default.
    /// </summary>
    [CodabixEntity(DefaultValue = false, DisplayName = "Is Simulation", Description = "If data should only be simulated and not be read or written from a physical PLC.", Order = 100)]
    public bool IsSimulation
    {
        get => GetValue(nameof(IsSimulation), false);
        set => SetValue(nameof(IsSimulation), value);
    }

    #endregion
}
