/*
 * Sends a connection request over the owner's stream, reads the peer's reply and returns what the
 * reply agreed as a ParsedFrame. A WriteRequest is filled with the payload length, the local
 * reference, optional TSAP values and the TPDU size choice. SendConnectionRequestAsync then writes
 * the frame from a pooled buffer, flushes, receives one frame through Owner.ReceiveAsync and
 * checks that it is a valid connection confirm. On success the owner's frameLength takes the
 * agreed TPDU size, and on every exit the owner's isReading flag is cleared.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Codabix.Rfc1006DevicePlugin
{
    sealed partial class FrameConnection : FramedStream
    {
        /// <summary>
        /// Settings for one connection request; Owner supplies the stream, buffer size, lock and
        /// receive call that SendConnectionRequestAsync uses.
        /// </summary>
        sealed class WriteRequest
        {
            /// <summary>
            /// Number of bytes written after the header: 7 fixed bytes, plus 2 plus the value
            /// length for each TSAP that is set, plus 3 when UseTpduSize is set. For example, no
            /// TSAPs with UseTpduSize gives 10; a value that is too small makes the writes run past
            /// the frame slice and throw.
            /// </summary>
            public int PayloadLength;
            /// <summary>
            /// Sent as the source reference and expected back as the destination reference in the
            /// confirm; the unchecked ushort cast keeps only the low 16 bits.
            /// </summary>
            public int TsapId;
            public ReadOnlyMemory<byte>? CallingTsap;
            public ReadOnlyMemory<byte>? CalledTsap;
            public bool UseTpduSize;
            public FrameConnection Owner;
            public CancellationToken CancelToken;

            public async ValueTask<ParsedFrame> SendConnectionRequestAsync()
            {
                try
                {
                    var length = 4 + PayloadLength;

                    var buffer = ArrayPool<byte>.Shared.Rent(length);

                    try
                    {
                        // Rented arrays can be longer than requested, so the frame is cut to the
                        // exact length before anything is written or sent.
                        var frame = buffer.AsMemory().Slice(0, length);
                        var position = SpanParser.WriteHeader(frame.Span, PayloadLength);

                        // The length indicator counts the TPDU bytes after itself, hence minus
                        // one; a PayloadLength of 10 gives 9.
                        frame.Span[position++] = (byte)(PayloadLength - 1);
                        // 0xE0 is the connection request code, followed by a zero destination
                        // reference because the peer has not yet given one.
                        frame.Span[position++] = 0xe0;
                        BinaryPrimitives.WriteUInt16BigEndian(frame.Span.Slice(position), 0);

                        position += 2;
                        BinaryPrimitives.WriteUInt16BigEndian(frame.Span.Slice(position), (ushort)TsapId);
                        position += 2;
                        // Class option byte 0; the confirm must carry the same value or it is
                        // rejected further down.
                        frame.Span[position++] = 0;

                        if (CallingTsap is not null)
                        {
                            frame.Span[position++] = 0xc1;
                            // The checked cast makes a value longer than 255 bytes throw
                            // OverflowException instead of writing a wrong length byte.
                            frame.Span[position++] = checked((byte)CallingTsap.Value.Length);
                            CallingTsap.Value.CopyTo(frame.Slice(position));

                            position += CallingTsap.Value.Length;
                        }

                        if (CalledTsap is not null)
                        {
                            frame.Span[position++] = 0xc2;
                            frame.Span[position++] = checked((byte)CalledTsap.Value.Length);
                            CalledTsap.Value.CopyTo(frame.Slice(position));

                            position += CalledTsap.Value.Length;
                        }

                        if (UseTpduSize)
                        {
                            // The size is sent as a power of two and Log2 rounds down, so a
                            // bufferSize of 1024 sends 10 and 1500 also sends 10.
                            var maxTPduSizeAsPower = (byte)BitOperations.Log2((uint)Owner.bufferSize);

                            frame.Span[position++] = 0xc0;
                            frame.Span[position++] = 0x01;
                            frame.Span[position++] = maxTPduSizeAsPower;
                        }

                        await Owner.stream.WriteAsync(frame, CancelToken).ConfigureAwait(false);
                    }
                    finally
                    {
                        // WriteAsync has already completed here, so the array can go back to the
                        // pool before the flush.
                        ArrayPool<byte>.Shared.Return(buffer);
                    }

                    await Owner.stream.FlushAsync(CancelToken).ConfigureAwait(false);

                    var (header, rentedBuffer) = await Owner.ReceiveAsync(CancelToken).ConfigureAwait(false);

                    try
                    {
                        var context = new ReadContext();

                        if (header == null)
                        {
                            throw new EndOfStreamException(StringTable.eg(1046593949));
                        }

                        if (header.Value.IsDisconnectRequest())
                        {
                            var (reason, data) = Owner.GetDisconnectReason(header.Value);

                            var details = string.Empty;

                            if (reason != 0)
                            {
                                // Reason 0 adds nothing; reasons 1 to 3 append their own text
                                // after the number, and any other non-zero reason adds only the
                                // number.
                                details += StringTable.eg(1046593704) + reason.ToString(CultureInfo.InvariantCulture) + reason switch
                                {
                                    1 => StringTable.eg(1046593798),
                                    2 => StringTable.eg(1046593890),
                                    3 => StringTable.eg(1046593873),
                                    _ => string.Empty
                                };
                            }

                            if (data is not null)
                            {
                                if (details.Length > 0)
                                {
                                    details += StringTable.eg(1046593720);
                                }

                                // Disconnect user data is shown as Base64, with a separator when a
                                // reason was written first.
                                details += StringTable.eg(1046593664) + Convert.ToBase64String(data) + StringTable.eg(1046593765);
                            }

                            throw new InvalidOperationException(StringTable.eg(1046593773) + details);
                        }
                        else if (!header.Value.IsConnectionConfirm())
                        {
                            throw new InvalidDataException(StringTable.eg(1046593583));
                        }

                        // Offset 2 skips the first two body bytes to reach the destination
                        // reference.
                        var offset = 2;
                        var destinationReference = BinaryPrimitives.ReadUInt16BigEndian(header.Value.Body.Span.Slice(offset));

                        offset += 2;

                        // A confirm whose destination reference does not match the TsapId that was
                        // sent is rejected.
                        if (destinationReference != TsapId)
                        {
                            throw new InvalidDataException(StringTable.eg(1046593651));
                        }

                        // The peer's own reference, handed back to the caller as the remote
                        // reference.
                        int sourceReference = BinaryPrimitives.ReadUInt16BigEndian(header.Value.Body.Span.Slice(offset));
                        offset += 2;

                        if (header.Value.Body.Span[offset++] != 0)
                        {
                            throw new InvalidDataException(StringTable.eg(1046594473));
                        }

                        // Defaults that hold when the confirm carries no matching parameters;
                        // OnParameter may overwrite them while ReadChain walks the parameters from
                        // offset onward.
                        context.TpduSize = 65531;
                        context.CallingTsap = default;
                        context.CalledTsap = default;

                        FramedStream.ReadChain(header.Value.Body, ref offset, context.OnParameter);

                        // Accepted sizes run from 4 to the smaller of bufferSize and 65531, so
                        // with a bufferSize of 1024 and no size parameter the default 65531 fails
                        // here.
                        if (context.TpduSize < 4 || context.TpduSize > Owner.bufferSize || context.TpduSize > 65531)
                        {
                            throw new InvalidDataException(StringTable.eg(1046594533));
                        }

                        Owner.frameLength = context.TpduSize;

                        return new ParsedFrame(sourceReference, context.CallingTsap, context.CalledTsap);
                    }
                    finally
                    {
                        // ReceiveAsync may return no buffer, so a buffer goes back to the pool
                        // only when one was given.
                        if (rentedBuffer is not null)
                        {
                            ArrayPool<byte>.Shared.Return(rentedBuffer);
                        }
                    }
                }
                finally
                {
                    // Runs on success and on every exception above, so this method never leaves
                    // isReading set.
                    lock (Owner.syncLock)
                    {
                        Owner.isReading = false;
                    }
                }
            }
        }

        sealed partial class ReadContext
        {
            /// <summary>
            /// Filled through OnParameter while one confirm is parsed; a new instance is created
            /// for each reply.
            /// </summary>
            public ReadOnlyMemory<byte>? CallingTsap;
            public ReadOnlyMemory<byte>? CalledTsap;
            public int TpduSize;
        }
    }

    /// <summary>
    /// Result of a successful confirm: the peer's reference and the TSAP values read from the
    /// confirm's parameters.
    /// </summary>
    readonly struct ParsedFrame
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly int remoteReference;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly ReadOnlyMemory<byte>? callingTsap;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly ReadOnlyMemory<byte>? calledTsap;

        public ParsedFrame(int remoteReference, ReadOnlyMemory<byte>? callingTsap, ReadOnlyMemory<byte>? calledTsap)
        {
            this.remoteReference = remoteReference;
            this.callingTsap = callingTsap;
            this.calledTsap = calledTsap;
        }
    }
}
