using System;
using Aklan;

internal abstract partial class ChannelInfoBase
{
    public String GetChannel() => _Channel;

    public String GetVCode() => _VCode;

    public String GetBuffer() => _Buffer;
}

/// <summary>A message the server received: its data (source), the sending channel and the processing code.</summary>
internal sealed class MessageEventArgs : ChannelSettingsBase
{
    public MessageEventArgs(String source, String sender, String dest, Int16 quality, Int16 request) : base(sender, dest, source, quality, request)
    {
    }
}

/// <summary>A data request the server received.</summary>
internal sealed class DataRequestEventArgs : ChannelSettingsBase
{
    public DataRequestEventArgs(String source, String sender, String dest, Int16 quality, Int16 request) : base(sender, dest, source, quality, request)
    {
    }
}

/// <summary>A reply to a message or data request the channel sent.</summary>
internal sealed class DataResponseEventArgs : ChannelInfoBase
{
    public DataResponseEventArgs(String source, String sender, String dest, Int16 quality) : base(sender, dest, source, quality)
    {
    }
}

/// <summary>An extended status of a connection of the server.</summary>
internal sealed class StatusEventArgs : EventArgs
{
    public StatusEventArgs(Int32 reference, Int32 connection, String status)
    {
        this.Reference = reference;
        this.Connection = connection;
        this.Status = status;
    }

    public Int32 Reference { get; }

    public Int32 Connection { get; }

    public String Status { get; }
}

internal sealed partial class ConnectionStateEventArgs
{
    public AklanConnectionState GetConnectionState() => _ConnectionState;

    public String GetMessage() => _Message;

    public Int32 GetCode() => _Code;
}
