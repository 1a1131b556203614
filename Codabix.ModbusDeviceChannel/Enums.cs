using Codabix.Plugin.ModbusDevice;
using System;

namespace Codabix.ModbusDeviceChannel
{
    /// <summary>
    /// The members carry no explicit values, so Tcp is 0 and Rtu is 1. A TransportType that is
    /// never assigned is therefore Tcp. Inserting or reordering members changes these numbers.
    /// </summary>
    [CodabixType(Name = "ModubsTransportType", DisplayName = "Modbus Transport Type", Description = "The tranport used to communicate with the Modbus device.")]
    public enum TransportType
    {
        [CodabixTypeValue(Name = "Tcp", DisplayName = "TCP", Description = "Modbus TCP.")]
        Tcp,
        /// <summary>
        /// Rtu takes the next implicit value, 1. A member added before it would shift that value.
        /// </summary>
        [CodabixTypeValue(Name = "Rtu", DisplayName = "RTU", Description = "Modbus RTU.")]
        Rtu
    }

    /// <summary>
    /// Numbering starts at 1, so default(Endianness) is 0, which matches no member. A field left
    /// unset holds neither LittleEndian nor BigEndian, and a switch over the two named cases will
    /// not match it.
    /// </summary>
    [CodabixType(Name = "ModbusEndianness", DisplayName = "Modbus Endianness", Description = "The endianness that is used when reading and writing data via Modbus.")]
    public enum Endianness
    {
        /// <summary>
        /// The explicit values fix the numbers regardless of member order, unlike TransportType.
        /// </summary>
        [CodabixTypeValue(Name = "LittleEndian", DisplayName = "LittleEndian", Description = "Little endian.")]
        LittleEndian = 1,
        [CodabixTypeValue(Name = "BigEndian", DisplayName = "BigEndian", Description = "Big endian.")]
        BigEndian = 2
    }

    //
    // Summary:
    //     Represents the stop bits values for serial communication.
    [CodabixType(Name = "ModbusSerialStopBits", DisplayName = "Modbus Serial StopBits", Description = "The number stop bits used to communicate with Modbus devices via serial communication.")]
    public enum StopBits
    {
        //
        // Summary:
        //     One stop bit.
        [CodabixTypeValue(Name = "One", DisplayName = "1", Description = "1 stop bit.")]
        One = 1,
        //
        // Summary:
        //     Two stop bits.
        [CodabixTypeValue(Name = "Two", DisplayName = "2", Description = "2 stop bits.")]
        Two = 2,
        //
        // Summary:
        //     1.5 stop bits.
        [CodabixTypeValue(Name = "OnePointFive", DisplayName = "1.5", Description = "1.5 stop bits.")]
        OnePointFive = 3
    }

    //
    // Summary:
    //     Defines the values for serial parity.
    [CodabixType(Name = "ModbusSerialParity", DisplayName = "Modbus Serial Parity", Description = "The parity bit setting used to communicate with Modbus devices via serial communication.")]
    public enum Parity
    {
        //
        // Summary:
        //     Null parity.
        [CodabixTypeValue(Name = "None", DisplayName = "None", Description = "None parity.")]
        None = 0,
        //
        // Summary:
        //     Odd parity.
        [CodabixTypeValue(Name = "Odd", DisplayName = "Odd", Description = "Odd parity.")]
        Odd = 1,
        //
        // Summary:
        //     Even parity.
        [CodabixTypeValue(Name = "Even", DisplayName = "Even", Description = "Even parity.")]
        Even = 2,
        //
        // Summary:
        //     Mark parity.
        [CodabixTypeValue(Name = "Mark", DisplayName = "Mark", Description = "Mark parity.")]
        Mark = 3,
        //
        // Summary:
        //     Space parity.
        [CodabixTypeValue(Name = "Space", DisplayName = "Space", Description = "Space parity.")]
        Space = 4
    }

    //
    // Summary:
    //     Specifies constants defining control protocol used in establishing a serial port
    //     communication for Modbus serial.
    [CodabixType(Name = "ModbusSerialHandshake", DisplayName = "Modbus Serial Handshake", Description = "The handshake setting used to communicate with Modbus devices via serial communication.")]
    public enum Handshake
    {
        //
        // Summary:
        //     No control is used for the handshake.
        [CodabixTypeValue(Name = "None", DisplayName = "None", Description = "No control is used for the handshake.")]
        None = 0,
        //
        // Summary:
        //     The XON / XOFF software control protocol. Uses XOFF to suspend the sending of
        //     data and XON to resume sending.
        [CodabixTypeValue(Name = "XOnXOff", DisplayName = "XON/XOFF", Description = "The XON / XOFF software control protocol is used.")]
        XOnXOff = 1,
        //
        // Summary:
        //     Request-To-Send (RTS) hardware flow control. RTS signal is set to 0 when the
        //     buffer is full and input can no longer be received. It is set to 1 when the
        //     input buffer is ready to receive data.
        [CodabixTypeValue(Name = "RequestToSend", DisplayName = "RTS", Description = "Request-To-Send (RTS) hardware flow control is used.")]
        RequestToSend = 2,
        //
        // Summary:
        //     Specifies that both the Request-to-Send (RTS) hardware control and the XON/XOFF
        //     software controls are used. Data transmission resumes on reception of the XON
        //     character. Transmission stops when the XOFF character is received. RTS signal
        //     is set to 0 when the input buffer is full and input can no longer be received.
        //     It is set to 1 when the space in input buffer is available.
        [CodabixTypeValue(Name = "RequestToSendXOnXOff", DisplayName = "RTS & XON/XOFF", Description = "Both the Request-to-Send (RTS) hardware control and the XON/XOFF software controls are used.")]
        RequestToSendXOnXOff = 3
    }
}
