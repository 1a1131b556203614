/*
 * Holds static state for the class: an int-to-string ConcurrentDictionary, two byte arrays with
 * offsets, a short, a reader for a stream with a 4-byte buffer, a seed and a state of type j.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;

namespace Codabix.Rfc1006DevicePlugin
{
    static partial class StringTable
    {
        static ConcurrentDictionary<int, string> cache;

        static byte[] primaryData;
        static int primaryOffset;
        static short shortKey;
        static byte[] secondaryData;
        static int secondaryOffset;

        sealed class FrameHeaderReader
        {
            Stream stream;
            byte[] buffer;

            public FrameHeaderReader(Stream stream)
            {
                this.stream = stream;
                buffer = new byte[4];
            }
        }

        static FrameHeaderReader headerReader;
        static int seed;

        static j state;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static StringTable()
        {
            var baseValue = -2115134247;
            var mixed = -1265776117 ^ baseValue;

            cache = new ConcurrentDictionary<int, string>();

            state |= (j)16;
            seed += -~~-~-~-~(baseValue + -1108598112 + mixed);
        }
    }
}
