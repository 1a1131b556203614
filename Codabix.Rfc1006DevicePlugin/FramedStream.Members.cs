using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

// The members of the TPKT/COTP stream that the framing code, the handshakes and the message writer call.
internal abstract partial class FramedStream
{
	/// <summary>The TPDU size agreed in the handshake; null before.</summary>
	public int? GetTpduSize() => this.frameLength;

	private protected bool AutoFlush() => this.autoFlush;

	/// <summary>Sends a message as data TPDUs, the last with the EOT bit.</summary>
	public ValueTask SendAsync(ReadOnlyMemory<byte> message, CancellationToken token)
	{
		lock (this.syncLock)
		{
			if (this.isWriting || !this.frameLength.HasValue)
				throw new InvalidOperationException("The connection is not open or already sending.");

			this.isWriting = true;
		}

		return this.WritePayloadCoreAsync(new[] { (message, true) }, token);
	}

	/// <summary>Receives the next part of a message into the buffer.</summary>
	public ValueTask<ProxyOptions> ReceiveAsync(Memory<byte> buffer, CancellationToken token)
	{
		lock (this.syncLock)
		{
			if (this.isReading)
				throw new InvalidOperationException("A receive is already running.");

			this.isReading = true;
		}

		return this.ReceiveCoreAsync(buffer, token);
	}

	/// <summary>Reads the next TPKT frame (null at the end of the stream); the buffer goes back to the shared pool.</summary>
	private protected ValueTask<(FrameHeader? Header, byte[] Buffer)> ReceiveAsync(CancellationToken token) => this.ReadNextFrameAsync(token);

	/// <summary>The reason and the additional information of a disconnect request.</summary>
	private protected (int Reason, byte[]? Data) GetDisconnectReason(FrameHeader header)
	{
		byte[]? data = null;
		var index = 7;
		ReadChain(header.Body, ref index, (id, value) =>
		{
			if (id == 0xE0)
				data = value.ToArray();
		});

		return (header.Body.Span[6], data);
	}

	/// <summary>Reads the variable part of a TPDU: parameters of code, length and value up to the header's end.</summary>
	private protected static void ReadChain(ReadOnlyMemory<byte> body, ref int index, Action<int, ReadOnlyMemory<byte>> handler)
	{
		var end = body.Span[0] + 1;
		while (index < end)
		{
			if (index + 2 > end || index + 2 + body.Span[index + 1] > end)
				throw new InvalidDataException("A TPDU parameter exceeds the header.");

			var length = body.Span[index + 1];
			handler(body.Span[index], body.Slice(index + 2, length));
			index += 2 + length;
		}
	}

	private void CheckFrameLength(int length)
	{
		if (length < 2 || length > Math.Max(this.bufferSize, 0x100) + 3)
			throw new InvalidDataException("The frame length " + length + " is out of bounds.");
	}

	/// <summary>Adds the counted frame to the write buffer, unless the buffer already holds frames and would overflow.</summary>
	private bool TryAppendFrame(ref HeaderLayout layout, ref ChunkCursor pending)
	{
		if (!pending.chunkWritten.HasValue)
			return true;

		var size = layout.HeaderSize + pending.chunkWritten.Value;
		if (pending.chunkLength > 0 && pending.chunkLength + size > this.bufferSize)
			return false;

		pending.chunkLength += size;
		pending.endPosition = pending.cursor;
		pending.chunkWritten = null;
		return true;
	}

	/// <summary>Writes the TPKT header and the data TPDU header in front of the frame's data.</summary>
	private static void WriteFrameHeader(bool isFinal, ref ChunkCursor pending, ref ChunkBuffer current)
	{
		if (!pending.chunkWritten.HasValue)
			return;

		var span = current.Payload.Span;
		var index = SpanParser.WriteHeader(span, 3 + pending.chunkWritten.Value);
		span[index++] = 2;
		span[index++] = 0xF0;
		span[index] = (byte)(isFinal ? 0x80 : 0);
		pending.chunkWritten = null;
	}

	protected virtual void Dispose(bool disposing)
	{
		if (!disposing)
			return;

		lock (this.syncLock)
		{
			if (this.currentFrameBuffer != null)
			{
				ArrayPool<byte>.Shared.Return(this.currentFrameBuffer);
				this.currentFrameBuffer = null;
				this.currentFrame = null;
			}
		}

		if (!this.leaveOpen)
			this.stream.Dispose();
	}

	protected virtual async ValueTask DisposeAsyncCore()
	{
		if (!this.leaveOpen)
			await this.stream.DisposeAsync().ConfigureAwait(false);
	}
}
