using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// Holds the description of a device.
/// </summary>
internal sealed class DeviceDescriptor
{
    /// <summary>
    /// Wraps an XElement in a reference type, so every holder of the same instance sees a
    /// reassigned element.
    /// </summary>
    private sealed class XmlHolder
    {
        public XElement element;
    }

    /// <summary>
    /// The different device model types.
    /// </summary>
    public enum DeviceKind
    {
        /// <summary>
        /// Any generation of LOGO!
        /// </summary>
        Logo = 0,

        /// <summary>
        /// Any series of Siemens S7-200
        /// </summary>
        S7200 = 1,

        /// <summary>
        /// Any series of Siemens S7-300
        /// </summary>
        S7300 = 2,

        /// <summary>
        /// Any generation of Siemens S7-1200
        /// </summary>
        S71200 = 3,

        /// <summary>
        /// Any generation of Siemens S7-1500
        /// </summary>
        S71500 = 4,
    }

    /// <summary>
    /// Specifies connection types for use on a device.
    /// </summary>
    public enum ChannelKind
    {
        /// <summary>
        /// The default channel type (Operator Panel) is used by the connection.
        /// </summary>
        Default = 0,

        /// <summary>
        /// The connection will perform simple read/write operations on a device. A connection of this type (OP) operates as a simple human machine interface (HMI).
        /// </summary>
        OperationPanel = 1,

        /// <summary>
        /// The connection will perform extended read/write operations on a device. A connection of this type operates as a programmer device.
        /// </summary>
        ProgrammerDevice = 2,

        /// <summary>
        /// A connection of this type operates in an different meaning like a PLC to PLC communication.
        /// </summary>
        Other = 3,
    }

    private readonly long serialNumber;
    private readonly string address;
    private readonly string title;

    private readonly int rack;
    private readonly int slot;

    /// <summary>
    /// DeviceKind numbers differ from S7DeviceChannelDeviceType (S7-300 is 2 here but 23 there, and
    /// S7-400 has no member here), so convert between them by name or mapping, never by cast.
    /// </summary>
    private readonly DeviceKind modelType;
    /// <summary>
    /// ChannelKind values 0 to 3 match S7DeviceChannelChannelType one to one, so a numeric cast
    /// keeps the meaning.
    /// </summary>
    private readonly ChannelKind networkConnectionType;

    private readonly int connectionTimeout;
    private readonly int readWriteTimeout;
    private readonly int reconnectTimeout;
    /// <summary>
    /// Unlike the other fields this one is not readonly, so the list can be replaced after
    /// construction.
    /// </summary>
    private List<PlcTypeDescriptor> defaultEntries;
}
