/*
 * Exposes the device channel's configuration as typed, read-only properties, each backed by a
 * named stored value through GetValue and described by a CodabixEntity attribute that gives its
 * default, display name, help text and Order. The settings fall into groups: protocol and session
 * storage, FTP access for when storage is FTP, the session number range, text encoding and command
 * syntax, command generation modes, and limits and timeouts. String properties pass null as the
 * second GetValue argument, enum properties pass the same value as their DefaultValue, and Int32
 * properties pass 0.
 */
using System;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.EuromapDevicePlugin;

internal sealed class EuromapDeviceSettings : CodabixDeviceChannelSettings
{
    /// <summary>
    /// Euromap63 is given both as the attribute default and as the GetValue argument.
    /// </summary>
    [CodabixEntity(
        DefaultValue = DeviceProtocolType.Euromap63,
        DisplayName = "Protocol",
        Description = "The protocol of the device to communicate with.",
        Order = 10
    )]
    public DeviceProtocolType Protocol
        => GetValue<DeviceProtocolType>(nameof(Protocol), DeviceProtocolType.Euromap63);

    /// <summary>
    /// Selects how the session directory is reached; the FTP settings below apply only when this is
    /// set to FTP, according to their descriptions.
    /// </summary>
    [CodabixEntity(
        DefaultValue = DeviceStorageType.LocalFileSystem,
        DisplayName = "Session Storage Type",
        Description = "The storage type used for accessing the session directory.",
        Order = 15)]
    public DeviceStorageType SessionStorageType
        => GetValue<DeviceStorageType>(nameof(SessionStorageType), DeviceStorageType.LocalFileSystem);

    /// <summary>
    /// The default path contains the %CodabixProjectDir% placeholder, and the path is read for
    /// whichever storage type is selected.
    /// </summary>
    [CodabixEntity(
        DefaultValue = @"%CodabixProjectDir%/userdata/EUROMAP-Session",
        DisplayName = "Session Path",
        Description = "The path to the machine's session directory for the specified storage type.",
        Order = 20)]
    public String SessionPath
        => GetValue<String>(nameof(SessionPath), null);

    /// <summary>
    /// All four FTP settings share Order 23, so Order alone does not fix their sequence among
    /// themselves.
    /// </summary>
    [CodabixEntity(
        DefaultValue = @"",
        DisplayName = "FTP Hostname",
        Description = "The hostname when FTP is used as storage type.",
        Order = 23)]
    public String FtpHostname
        => GetValue<String>(nameof(FtpHostname), null);

    /// <summary>
    /// The attribute default of 21 is the standard FTP control port.
    /// </summary>
    [CodabixEntity(
        DefaultValue = 21,
        DisplayName = "FTP Port",
        Description = "The TCP port when FTP is used as storage type.",
        Order = 23)]
    public Int32 FtpPort
        => GetValue<Int32>(nameof(FtpPort), default);

    [CodabixEntity(
        DefaultValue = @"",
        DisplayName = "FTP Username",
        Description = "The username when FTP is used as storage type.",
        Order = 23)]
    public String FtpUsername
        => GetValue<String>(nameof(FtpUsername), null);

    /// <summary>
    /// Unlike the other FTP strings, this one also carries CodabixEntityValueType with the password
    /// value type provider.
    /// </summary>
    [CodabixEntity(
        DefaultValue = @"",
        DisplayName = "FTP Password",
        Description = "The password when FTP is used as storage type.",
        Order = 23)]
    [CodabixEntityValueType(typeof(CodabixEntityPasswordValueTypeProvider))]
    public String FtpPassword
        => GetValue<String>(nameof(FtpPassword), null);

    /// <summary>
    /// Together with Max Session Number this sets a half-open range: with the defaults 0 and 10000,
    /// the numbers 0 through 9999 can be used, 10000 in all.
    /// </summary>
    [CodabixEntity(
        DefaultValue = 0,
        DisplayName = "Min Session Number",
        Description = "The lowest session number to be used.",
        Order = 30
    )]
    public Int32 MinSessionNumber
        => GetValue<Int32>(nameof(MinSessionNumber), default);

    [CodabixEntity(
        DefaultValue = 10000,
        DisplayName = "Max Session Number",
        Description = "The (exclusive) highest session number to be used.",
        Order = 40
    )]
    public Int32 MaxSessionNumber
        => GetValue<Int32>(nameof(MaxSessionNumber), default);

    [CodabixEntity(
        DefaultValue = DeviceEncoding.UTF8,
        DisplayName = "Encoding",
        Description = "The encoding of the device to communicate with.",
        Order = 50
    )]
    public DeviceEncoding Encoding
        => GetValue<DeviceEncoding>(nameof(Encoding), DeviceEncoding.UTF8);

    [CodabixEntity(
        DefaultValue = DeviceLineEnding.CrLf,
        DisplayName = "Line Ending",
        Description = "The line ending of the device to communicate with.",
        Order = 60
    )]
    public DeviceLineEnding LineEnding
        => GetValue<DeviceLineEnding>(nameof(LineEnding), DeviceLineEnding.CrLf);

    /// <summary>
    /// List Delimiter ',' and Command Ending ';' are strings rather than single characters, so
    /// values longer than one character can be stored.
    /// </summary>
    [CodabixEntity(
        DefaultValue = ",",
        DisplayName = "List Delimiter",
        Description = "The list delimiter.",
        Order = 70
    )]
    public String ListDelimiter
        => GetValue<String>(nameof(ListDelimiter), null);

    [CodabixEntity(
        DefaultValue = ";",
        DisplayName = "Command Ending",
        Description = "The command ending for session/command files.",
        Order = 80
    )]
    public String CommandEnding
        => GetValue<String>(nameof(CommandEnding), null);

    /// <summary>
    /// This mode setting and the three after it each default to their enum's Default member, both
    /// in the attribute and in the GetValue argument.
    /// </summary>
    [CodabixEntity(
        DefaultValue = DeviceCommandFormat.Default,
        DisplayName = "Command Format",
        Description = "Specifies how session/job commands should be formatted.",
        Order = 90
    )]
    public DeviceCommandFormat CommandFormat
        => GetValue<DeviceCommandFormat>(nameof(CommandFormat), DeviceCommandFormat.Default);

    [CodabixEntity(
        DefaultValue = DeviceReadValueMode.Default,
        DisplayName = "Read Value Mode",
        Description = "Specifies how the REPORT command is generated when values are to be read.",
        Order = 100
    )]
    public DeviceReadValueMode ReadValueMode
        => GetValue<DeviceReadValueMode>(nameof(ReadValueMode), DeviceReadValueMode.Default);

    [CodabixEntity(
        DefaultValue = DeviceEventDataMode.Default,
        DisplayName = "Event Data Mode",
        Description = "Specifies how the EVENT command is generated when alarms/changes are to be monitored.",
        Order = 110
    )]
    public DeviceEventDataMode EventDataMode
        => GetValue<DeviceEventDataMode>(nameof(EventDataMode), DeviceEventDataMode.Default);

    [CodabixEntity(
        DefaultValue = DeviceCommandResponseMode.Default,
        DisplayName = "Command Response Mode",
        Description = "Specifies whether processing of log files may start before the result appears in the command response file.",
        Order = 120
    )]
    public DeviceCommandResponseMode CommandResponseMode
        => GetValue<DeviceCommandResponseMode>(nameof(CommandResponseMode), DeviceCommandResponseMode.Default);

    /// <summary>
    /// A value of 0 means no job limit per session, and any positive value caps the number of jobs
    /// in one session.
    /// </summary>
    [CodabixEntity(
        DefaultValue = 0,
        DisplayName = "Max Jobs",
        Description = "The maximum number of jobs per session (0=Unlimited).",
        Order = 130
    )]
    public Int32 MaxJobs
        => GetValue<Int32>(nameof(MaxJobs), default);

    /// <summary>
    /// The value is stored as a plain Int32 with an attribute default of 10000, and the setting
    /// itself carries no unit.
    /// </summary>
    [CodabixEntity(
        DefaultValue = 10000,
        DisplayName = "Operation Timeout",
        Description = "The timeout to apply when executing operations.",
        Order = 140
    )]
    public Int32 OperationTimeout
        => GetValue<Int32>(nameof(OperationTimeout), default);

    /// <summary>
    /// This defaults to false in both places, so break detection through GETINFO must be switched
    /// on explicitly.
    /// </summary>
    [CodabixEntity(
        DefaultValue = false,
        DisplayName = "Use Break Detection",
        Description = "Specifies whether to send GETINFO commands in order to detect lost report/event jobs in the machine.",
        Order = 150
    )]
    public Boolean UseBreakDetection
        => GetValue<Boolean>(nameof(UseBreakDetection), false);
}
