using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Codabix.Rfc1006DevicePlugin
{
    // The client side of the connection: the connection request (CR) and its confirm (CC).
    sealed partial class FrameConnection
    {
        public FrameConnection(Stream stream, int bufferSize, bool leaveOpen)
            : base(stream, bufferSize, leaveOpen)
        {
        }

        /// <summary>
        /// Checks the handshake parameters and gives the length of the connection request's TPDU and the TPDU size code.
        /// </summary>
        public static void CheckHandshakeParameters(int bufferSize, ReadOnlyMemory<byte>? callingTsap, ReadOnlyMemory<byte>? calledTsap, int reference, out int payloadLength, out int tpduSizeCode)
        {
            if (bufferSize < 128 || bufferSize > 65536 || (bufferSize & (bufferSize - 1)) != 0)
                throw new ArgumentOutOfRangeException(nameof(bufferSize));

            if (reference is < 0 or > ushort.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(reference));

            if (callingTsap?.Length > 32 || calledTsap?.Length > 32)
                throw new ArgumentException("A TSAP has at most 32 bytes.");

            payloadLength = 7 + (callingTsap.HasValue ? 2 + callingTsap.Value.Length : 0) + (calledTsap.HasValue ? 2 + calledTsap.Value.Length : 0) + 3;
            tpduSizeCode = System.Numerics.BitOperations.Log2((uint)bufferSize);
        }

        /// <summary>
        /// Sends the connection request with the calling and called TSAPs and waits for the partner's confirm.
        /// </summary>
        public async ValueTask<ParsedFrame> HandshakeAsync(ReadOnlyMemory<byte>? callingTsap, ReadOnlyMemory<byte>? calledTsap, int reference, CancellationToken cancellation)
        {
            CheckHandshakeParameters(bufferSize, callingTsap, calledTsap, reference, out var payloadLength, out _);

            var request = new WriteRequest
            {
                PayloadLength = payloadLength,
                TsapId = reference,
                CallingTsap = callingTsap,
                CalledTsap = calledTsap,
                UseTpduSize = true,
                Owner = this,
                CancelToken = cancellation,
            };

            return await request.SendConnectionRequestAsync().ConfigureAwait(false);
        }

        sealed partial class ReadContext
        {
            /// <summary>A parameter of the connection confirm.</summary>
            public void OnParameter(int parameterId, ReadOnlyMemory<byte> parameter)
            {
                switch (parameterId)
                {
                    case 0xC0:
                        if (parameter.Length < 1 || parameter.Span[0] > 16)
                            throw new InvalidDataException(StringTable.eg(1046594533));

                        TpduSize = 1 << parameter.Span[0];
                        break;
                    case 0xC1:
                        CallingTsap = parameter.ToArray();
                        break;
                    case 0xC2:
                        CalledTsap = parameter.ToArray();
                        break;
                }
            }
        }
    }
}
