/*
 * Turns groups of seven bytes into doubles in the range [0, 1), each with 53 bits of precision.
 */
using System;

namespace Codabix.Utils
{
    public static class NumberHelper
    {
        /// <summary>
        /// https://developer.mozilla.org/en-US/docs/Web/JavaScript/Reference/Global_Objects/Number/MAX_SAFE_INTEGER
        /// </summary>
        public const long MaxSafeFloatingPointInteger = 9007199254740991;

        internal static void ConvertBytesToDoubles(Span<byte> source, Span<double> destination)
        {
            // Each double takes seven bytes (8n - n), so two doubles need exactly 14. Any other
            // length throws.
            if (source.Length != (destination.Length * sizeof(long) - destination.Length))
            {
                throw new ArgumentException("Illegal array length");
            }

            int index = 0;
            for (int i = 0; i < destination.Length; i++)
            {
                long value = 0;

                // Builds a 56-bit value from seven bytes, big-endian.
                for (int j = 0; j < sizeof(long) - 1; j++)
                {
                    value = (value << 8) | source[index++];
                }

                // Shifting right by three keeps the top 53 bits. Example: seven 0xFF bytes give
                // 2^56-1, then 2^53-1, and dividing by 2^53 gives just under 1.
                value >>= 7 - 4;

                destination[i] = value / (double)(MaxSafeFloatingPointInteger + 1);
            }
        }
    }
}
