using System;

// The TPDU of a TPKT frame (RFC 1006 / ISO 8073 class 0): length indicator, TPDU code, then the fixed part and the parameters.
internal readonly partial struct FrameHeader
{
	private const int ConnectionRequest = 0xE0, ConnectionConfirm = 0xD0, DisconnectRequest = 0x80, Data = 0xF0;

	private int Code => this.Body.Span[1] & 0xF0;

	/// <summary>The length of the TPDU header (length indicator + 1).</summary>
	public int GetCotpLength() => this.Body.Span[0] + 1;

	public bool IsData() => this.Code == Data;

	public bool IsConnectionRequest() => this.Code == ConnectionRequest;

	public bool IsConnectionConfirm() => this.Code == ConnectionConfirm;

	public bool IsDisconnectRequest() => this.Code == DisconnectRequest;

	/// <summary>The data TPDU ends the message (EOT bit).</summary>
	public bool IsLastPart => (this.Body.Span[2] & 0x80) != 0;
}

/// <summary>The kind of a receive result.</summary>
internal enum FrameKind
{
	Data,
	Close,
}

/// <summary>A receive result: the kind, the bytes received and whether they end the message.</summary>
internal readonly partial struct ProxyOptions
{
	public FrameKind Kind => this.kind;

	public int Count => this.count;

	public bool EndOfMessage => this.endOfMessage;
}

/// <summary>A connection request: the partner's reference, its TPDU size and its calling and called TSAPs.</summary>
internal readonly partial struct ChannelOptions
{
	public int RemoteReference => this.remoteReference;

	public int TpduSize => this.tpduSize;

	/// <summary>The called (local) TSAP.</summary>
	public ReadOnlyMemory<byte>? GetCalledTsap() => this.calledTsap;

	/// <summary>The calling (remote) TSAP.</summary>
	public ReadOnlyMemory<byte>? GetCallingTsap() => this.callingTsap;
}

/// <summary>The TPKT header: version 3, reserved, the frame's length (header included, big endian).</summary>
internal static class SpanParser
{
	public static int WriteHeader(Span<byte> span, int tpduLength)
	{
		span[0] = 3;
		span[1] = 0;
		System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(span.Slice(2), checked((ushort)(tpduLength + 4)));
		return 4;
	}

	public static void ReadHeader(ArraySegment<byte> segment, out int tpduLength)
	{
		if (segment[0] != 3)
			throw new System.IO.InvalidDataException("The frame is no TPKT frame (version " + segment[0] + ").");

		tpduLength = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(segment.AsSpan(2)) - 4;
	}
}

internal static class SocketConfigurator
{
	public static void Configure(System.Net.Sockets.Socket socket, ConnectionSettings? settings)
	{
		socket.NoDelay = true;
		socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.KeepAlive, true);
	}
}

internal static class ArgumentGuard
{
	public static void DenyNotPositive(int value, string parameterName)
	{
		if (value <= 0)
			throw new ArgumentOutOfRangeException(parameterName);
	}
}

internal sealed partial class ConnectionSettings
{
	public int? Timeout { get; set; }

	public int? RetryCount { get; set; }

	public int? RetryDelay { get; set; }
}
