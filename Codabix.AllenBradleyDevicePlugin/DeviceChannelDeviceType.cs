/*
 * Exposes the supported controller types to Codabix as an enumeration type, giving each value a
 * name and display text. Each value equals its counterpart in ControllerFamily: Logix 0, Plc5 1,
 * Slc500 2, LogixPccc 3, Micro800 4, MicroLogix 5. A numeric cast between the two enums therefore
 * keeps the meaning.
 */
using Codabix.Core;
using Codabix.EntityModel.Types;

namespace Codabix.AllenBradleyDevicePlugin
{
    /// <summary>
    /// Defines the enumaration type of the various device types.
    /// </summary>
    [CodabixType(Name = "AllenBradleyDeviceType", DisplayName = "Allen-Bradley Device Type",
        Description = "Defines the different device types supported.")]
    internal enum DeviceChannelDeviceType
    {
        /// <summary>
        /// Members are listed out of numeric order, and each keeps its explicit value regardless of
        /// position.
        /// </summary>
        [CodabixTypeValue(Name = "Logix", DisplayName = "ControlLogix/CompactLogix",
            Description = "ControlLogix/CompactLogix")]
        Logix = 0,

        [CodabixTypeValue(Name = "Micro800", DisplayName = "Micro800", Description = "Micro800")]
        Micro800 = 4,

        [CodabixTypeValue(Name = "MicroLogix", DisplayName = "MicroLogix", Description = "MicroLogix")]
        MicroLogix = 5,

        [CodabixTypeValue(Name = "PLC-5", DisplayName = "PLC-5", Description = "PLC-5")]
        Plc5 = 1,

        /// <summary>
        /// Shares the value 3 with ControllerFamily.LogixPccc.
        /// </summary>
        [CodabixTypeValue(Name = "Logix-PCCC", DisplayName = "Logix-PCCC (PLC-5)",
            Description = "Logix using the PLC-5 protocol")]
        LogixPccc = 3,

        [CodabixTypeValue(Name = "SLC 500", DisplayName = "SLC 500", Description = "SLC 500")]
        Slc500 = 2
    }
}
