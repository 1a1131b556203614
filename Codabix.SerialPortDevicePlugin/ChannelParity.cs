using Codabix.CodeGenerator.Attributes;

namespace Codabix.SerialPortDevicePlugin
{
    /// <summary>
    /// Defines the different parity bit to use to communicate with via serial interfaces.
    /// </summary>
    [CodabixType(Name = "Serial_Parity", DisplayName = "Serial Parity", Description = "Defines the different parity bit to use to communicate with via serial interfaces.")]
    internal enum ChannelParity
    {
        /// <summary>
        /// No parity check occurs.
        /// </summary>
        [CodabixTypeValue(Name = "None", DisplayName = "None", Description = "No parity check occurs.")]
        None = 0,

        /// <summary>
        /// Sets the parity bit so that the count of bits set is an odd number.
        /// </summary>
        [CodabixTypeValue(Name = "Odd", DisplayName = "Odd", Description = "Sets the parity bit so that the count of bits set is an odd number.")]
        Odd = 1,

        /// <summary>
        /// Sets the parity bit so that the count of bits set is an even number.
        /// </summary>
        [CodabixTypeValue(Name = "Even", DisplayName = "Even", Description = "Sets the parity bit so that the count of bits set is an even number.")]
        Even = 2,

        /// <summary>
        /// Leaves the parity bit set to 1.
        /// </summary>
        [CodabixTypeValue(Name = "Mark", DisplayName = "Mark", Description = "Leaves the parity bit set to 1.")]
        Mark = 3,

        /// <summary>
        /// Leaves the parity bit set to 0.
        /// </summary>
        [CodabixTypeValue(Name = "Space", DisplayName = "Space", Description = "Leaves the parity bit set to 0.")]
        Space = 4,
    }
}
