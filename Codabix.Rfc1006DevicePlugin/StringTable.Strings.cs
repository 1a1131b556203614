using System;

namespace Codabix.Rfc1006DevicePlugin
{
    // The assembly's string table: each id to the string its caller needs.
    static partial class StringTable
    {
        public static string eg(int id) => Get(id);

        public static string Get(int id) => id switch
        {
            1046593583 => "Expected a connection confirm from the partner.",
            1046593651 => "The connection confirm names another connection reference.",
            1046593664 => "data: ",
            1046593704 => "reason ",
            1046593720 => ", ",
            1046593765 => "",
            1046593773 => "The partner refused the connection: ",
            1046593798 => " (congestion)",
            1046593873 => " (reference overflow)",
            1046593890 => " (session entity not attached to TSAP)",
            1046593949 => "The partner closed the connection during the handshake.",
            1046594430 => "bufferSize",
            1046594473 => "The partner uses an unsupported class or extended format.",
            1046594533 => "The partner's TPDU size is out of bounds.",
            1046594563 => "The connection is closed.",
            1046594590 => "Disconnected",
            1046594601 => "Connection failed: ",
            1046594644 => "RFC-1006: the channel status could not be updated: ",
            1046594685 => "Disconnected",
            1046594829 => "Connected",
            1046594874 => "Connected",
            1046594947 => "Nodes",
            1046594959 => "Starting",
            1046594981 => "Settings",
            1046594994 => "Started",
            1046595046 => "Stopped",
            1046595275 => "stream",
            1046595286 => "The stream is not connected.",
            1046595483 => "writeHandler",
            1046595561 => "utf-8",
            1046595992 => "yyyy-MM-dd",
            1046596874 => "A close result carries no data.",
            1046597300 => "The connection ended within a frame.",
            1046597348 => "stream",
            1046597367 => "The stream must be readable and writable.",
            1046597428 => "The frame buffer was not filled.",
            1046597456 => "Unexpected TPDU type.",
            1046597483 => "Unexpected connection request or confirm on an open connection.",
            _ => throw new ArgumentOutOfRangeException(nameof(id)),
        };
    }

    [Flags]
    enum j
    {
        None = 0,
        Initialized = 16,
    }
}

// the global-namespace classes (framing, message writer, node glue) use the same table
internal static class StringTable
{
    public static string eg(int id) => Codabix.Rfc1006DevicePlugin.StringTable.Get(id);

    public static string Get(int id) => Codabix.Rfc1006DevicePlugin.StringTable.Get(id);
}
