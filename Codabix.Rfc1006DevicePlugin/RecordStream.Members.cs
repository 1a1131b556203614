using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

// The server side of the connection: the partner's connection request (CR) and the confirm (CC).
internal sealed partial class RecordStream
{
	public RecordStream(Stream stream, int bufferSize, bool leaveOpen)
		: base(stream, bufferSize, leaveOpen)
	{
	}

	/// <summary>Checks the server's handshake parameters.</summary>
	public static void CheckHandshakeParameters(int bufferSize, int maxFrameSize, ReadOnlyMemory<byte>? localTsap, ReadOnlyMemory<byte>? remoteTsap, int reference, out int confirmLength, out int tpduSize, out int tpduSizeCode)
	{
		Codabix.Rfc1006DevicePlugin.FrameConnection.CheckHandshakeParameters(bufferSize, remoteTsap, localTsap, reference, out confirmLength, out tpduSizeCode);
		tpduSize = Math.Min(bufferSize, maxFrameSize);
	}

	/// <summary>Receives the partner's connection request and confirms it; the request names the TSAPs.</summary>
	public async ValueTask<ChannelOptions> AcceptAsync(CancellationToken token)
	{
		var request = await this.ReceiveConnectionRequestAsync(token).ConfigureAwait(false);

		// the TPDU size: the partner's, at most the buffer's (a power of two, as its code says)
		this.frameLength = 1 << System.Numerics.BitOperations.Log2((uint)Math.Min(request.TpduSize, this.bufferSize));

		var called = request.GetCalledTsap();
		var calling = request.GetCallingTsap();
		var payloadLength = 7 + (called.HasValue ? 2 + called.Value.Length : 0) + (calling.HasValue ? 2 + calling.Value.Length : 0) + 3;
		await this.SendConnectionConfirmAsync(payloadLength, request.RemoteReference, 1, called, calling, true, token).ConfigureAwait(false);
		return request;
	}
}
