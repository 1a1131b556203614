/*
 * Runs the receiving side of the RFC1006 connection handshake: a connection request is read and
 * parsed into channel options, and a connection confirm is built in a pooled buffer and written
 * back. The parsed destination TSAP and TPDU size are kept in _tsaps. Each method clears its read
 * or write flag under syncLock in a finally block, so the flag is released even when parsing or
 * writing throws.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

internal sealed partial class RecordStream : FramedStream
{
	#region "members"

	/// <summary>
	/// Holds the destination TSAP and payload size from the last accepted connection request; stays
	/// null until one is parsed.
	/// </summary>
	private (int DestinationTsap, int TpduSize)? _tsaps;

	#endregion

	#region "methods"

	/// <summary>
	/// Receives a connection request via the connection.
	/// </summary>
	private async ValueTask<ChannelOptions> ReceiveConnectionRequestAsync(CancellationToken token)
	{
		try
		{
			(var packet, var data) = await this.ReceiveAsync(token).ConfigureAwait(false);

			try
			{
				ReadOnlyMemory<byte>? callingTsap = default;
				ReadOnlyMemory<byte>? calledTsap = default;
				// Used as the payload size when the request carries no TPDU size parameter.
				var payloadLength = 65531;

				if (packet is not FrameHeader packetValue)
					throw new EndOfStreamException("EOF");

				if (!packetValue.IsConnectionRequest())
					throw new InvalidDataException("Expected data packet but got: ");

				// Body bytes 2 and 3 are skipped, so the destination TSAP is read from offset 4.
				var index = 2;

				index += 2;

				var destinationTsap = BinaryPrimitives.ReadUInt16BigEndian(packetValue.Body.Span.Slice(index));

				index += 2;

				// A nonzero option byte means extended formats, which are rejected before the
				// parameter chain is read.
				if (packetValue.Body.Span[index++] != 0x00)
					throw new InvalidDataException("Unsupported extended formats used");

				void chainHandler(int parameterId, ReadOnlyMemory<byte> parameter)
				{
					switch (parameterId)
					{
						case 0xC0:
							if (parameter.Length < 1 || parameter.Span[0] > 30)
								throw new InvalidDataException("Received TPDU size parameter is invalid");

							// The parameter is a power-of-two exponent, so a value of 10 gives
							// 1024.
							payloadLength = 1 << parameter.Span[0];
							break;

						case 0xC1:
							callingTsap = parameter;
							break;

						case 0xC2:
							calledTsap = parameter;
							break;
					}
				}

				ReadChain(packetValue.Body, ref index, chainHandler);

				// Exponent 16 gives 65536, which is above 65531 and is rejected here, as is any
				// value below 4.
				if (payloadLength < 4 || payloadLength > 65531)
					throw new InvalidDataException("Received data package is out of bouds for the TPDU size");

				_tsaps = (destinationTsap, payloadLength);

				return new(destinationTsap, payloadLength, callingTsap, calledTsap);
			}
			finally
			{
				if (data != null)
					ArrayPool<byte>.Shared.Return(data);
			}
		}
		finally
		{
			lock (this.syncLock)
				this.isReading = false;
		}
	}

	/// <summary>
	/// Sends a connection confirm via the connection.
	/// </summary>
	private async ValueTask SendConnectionConfirmAsync(int payloadLength, int destinationReference, int sourceReference, ReadOnlyMemory<byte>? calledTsap, ReadOnlyMemory<byte>? callingTsap, bool includeTpduSize, CancellationToken token)
	{
		try
		{
			// Four header bytes precede the payload, so a payload of 1024 needs 1028 bytes.
			var length = 4 + payloadLength;
			var data = ArrayPool<byte>.Shared.Rent(length);

			try
			{
				var body = data.AsMemory();
				// The rented array may be longer than requested, so only the first length bytes
				// are written and sent.
				Memory<byte> package = body.Slice(0, length);
				var index = SpanParser.WriteHeader(package.Span, payloadLength);

				package.Span[index++] = (byte)(payloadLength - 1);
				package.Span[index++] = 0xD0;

				BinaryPrimitives.WriteUInt16BigEndian(package.Span.Slice(index), (ushort)destinationReference);
				index += 2;

				BinaryPrimitives.WriteUInt16BigEndian(package.Span.Slice(index), (ushort)sourceReference);
				index += 2;

				package.Span[index++] = 0x00;

				if (calledTsap.HasValue)
				{
					package.Span[index++] = 0xC2;
					package.Span[index++] = checked((byte)calledTsap.Value.Length);

					calledTsap.Value.CopyTo(package.Slice(index));
					index += calledTsap.Value.Length;
				}

				if (callingTsap.HasValue)
				{
					package.Span[index++] = 0xC1;
					package.Span[index++] = checked((byte)callingTsap.Value.Length);

					callingTsap.Value.CopyTo(package.Slice(index));
					index += callingTsap.Value.Length;
				}

				if (includeTpduSize)
				{
					// Reverses the size decoding in the request, so a frame length of 1024 is sent
					// as exponent 10.
					var tpduSizeCode = (byte)BitOperations.Log2((uint)this.frameLength.Value);

					package.Span[index++] = 0xC0;
					package.Span[index++] = 0x01;
					package.Span[index++] = tpduSizeCode;
				}

				await this.stream.WriteAsync(package, token).ConfigureAwait(false);
			}
			finally
			{
				if (data != null)
					ArrayPool<byte>.Shared.Return(data);
			}

			if (this.AutoFlush())
			{
				await this.stream.FlushAsync(token).ConfigureAwait(false);
			}
		}
		finally
		{
			lock (this.syncLock)
				this.isWriting = false;
		}
	}

	#endregion
}
