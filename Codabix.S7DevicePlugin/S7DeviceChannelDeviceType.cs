using Codabix.Configuration;
using System;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// A settings object which contains persistent settings to open, validate and close a S7 Plugin Device Channel.
    /// </summary>
    [CodabixType(Name = "S7DeviceType", DisplayName = "S7 Device Type", Description = "Defines the different device types supported.")]
    public enum S7DeviceChannelDeviceType
    {
        /// <summary>
        /// The Siemens LOGO! is a DDC-Module (Direct Digital Control), which represents a small programmable logic controller (PLC).
        /// </summary>
        [CodabixTypeValue(Name = "Logo", DisplayName = "LOGO!", Description = "The Siemens LOGO! is a DDC-Module (Direct Digital Control), which represents a small programmable logic controller (PLC).")]
        Logo = 0,

        /// <summary>
        /// The Siemens Simatic S7-200, the smallest programmable logic controller (PLC) provided by the Siemens AG.
        /// </summary>
        [CodabixTypeValue(Name = "S7200", DisplayName = "S7-200", Description = "The Siemens Simatic S7-200, the smallest programmable logic controller (PLC) provided by the Siemens AG.")]
        S7200 = 1,

        /// <summary>
        /// The Siemens Simatic S7-300, one of the most common and the biggest programmable logic controller (PLC) provided by the Siemens AG.
        /// </summary>
        [CodabixTypeValue(Name = "S7300", DisplayName = "S7-300", Description = "The Siemens Simatic S7-300, one of the most common and the biggest programmable logic controller (PLC) provided by the Siemens AG.")]
        S7300 = 23,

        /// <summary>
        /// The Siemens Simatic S7-400, one of the most common and the biggest programmable logic controller (PLC) provided by the Siemens AG.
        /// </summary>
        [CodabixTypeValue(Name = "S7400", DisplayName = "S7-400", Description = "The Siemens Simatic S7-400, one of the most common and the biggest programmable logic controller (PLC) provided by the Siemens AG.")]
        S7400 = 24,

        /// <summary>
        /// The Siemens Simatic S7-1200, the official successor of the Siemens Simatic S7-200 since 2009.
        /// </summary>
        [CodabixTypeValue(Name = "S71200", DisplayName = "S7-1200", Description = "The Siemens Simatic S7-1200, the official successor of the Siemens Simatic S7-200 since 2009.")]
        S71200 = 3,

        /// <summary>
        /// The Siemens Simatic S7-1500, the official successor of the Siemens Simatic S7-300 and S7-400 since 2012.
        /// </summary>
        [CodabixTypeValue(Name = "S71500", DisplayName = "S7-1500", Description = "The Siemens Simatic S7-1500, the official successor of the Siemens Simatic S7-300 and S7-400 since 2012.")]
        S71500 = 4,
    }

    /// <summary>
    /// Specifies connection types for use on a device.
    /// </summary>
    [CodabixType(Name = "S7ChannelType", DisplayName = "S7 Channel Type", Description = "Specifies how a connection will operate on the device.")]
    public enum S7DeviceChannelChannelType
    {
        /// <summary>
        /// The default channel type (Operator Panel) is used by the connection.
        /// </summary>
        [CodabixTypeValue(Name = "Default", DisplayName = "Default", Description = "The default channel type (Operator Panel) is used by the connection.")]
        Default = 0,

        /// <summary>
        /// The connection will perform simple read/write operations on a device. A connection of this type (OP) operates as a simple human machine interface (HMI).
        /// </summary>
        [CodabixTypeValue(Name = "OperationPanel", DisplayName = "Operator Panel", Description = "The connection will perform simple read/write operations on a device. A connection of this type (OP) operates as a simple human machine interface (HMI).")]
        OperationPanel = 1,

        /// <summary>
        /// The connection will perform extended read/write operations on a device. A connection of this type operates as a programmer device.
        /// </summary>
        [CodabixTypeValue(Name = "ProgrammerDevice", DisplayName = "Programmer Device", Description = "The connection will perform extended read/write operations on a device. A connection of this type operates as a programmer device.")]
        ProgrammerDevice = 2,

        /// <summary>
        /// A connection of this type operates in an different meaning like a PLC to PLC communication.
        /// </summary>
        [CodabixTypeValue(Name = "Other", DisplayName = "Other", Description = "A connection of this type operates in an different meaning like a PLC to PLC communication.")]
        Other = 3,
    }

    /// <summary>
    /// Specifies how date/time values are interpreted.
    /// </summary>
    public enum S7DeviceChannelDateTimeInterpretation
    {
        /// <summary>
        /// Date/time is converted as Coordinated Universal Time to user stored in numeric result.
        /// </summary>
        [CodabixTypeValue(Name = "UTC", DisplayName = "UTC")]
        Utc = 0,

        /// <summary>
        /// Date/time is converted as local time zone values to user stored in numeric result.
        /// </summary>
        [CodabixTypeValue(Name = "Local", DisplayName = "Local")]
        Local = 1,
    }
}
