/*
 * Adds byte, short, long and float variants of Random's integer and double methods, each narrowing
 * or combining results from the Random it extends.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorvirix {
    public static class RandomExtensions {
        public static byte NextByte(this Random random) {
            // Next(255) returns 0 to 254, so the parameterless form never returns 255.
            return random.NextByte(byte.MaxValue);
        }
        public static byte NextByte(this Random random, byte maxValue) {
            return (byte)random.Next(maxValue);
        }
        public static byte NextByte(this Random random, byte minValue, byte maxValue) {
            return (byte)random.Next(minValue, maxValue);
        }
        public static short NextInt16(this Random random) {
            // Likewise 0 to 32766; the bounded overloads throw as Random.Next does for a negative
            // maxValue or a minValue above maxValue.
            return random.NextInt16(short.MaxValue);
        }
        public static short NextInt16(this Random random, short maxValue) {
            return (short)random.Next(maxValue);
        }
        public static short NextInt16(this Random random, short minValue, short maxValue) {
            return (short)random.Next(minValue, maxValue);
        }
        public static int NextInt32(this Random random) {
            return random.Next();
        }
        public static int NextInt32(this Random random, int maxValue) {
            return random.Next(maxValue);
        }
        public static int NextInt32(this Random random, int minValue, int maxValue) {
            return random.Next(minValue, maxValue);
        }
        public static long NextInt64(this Random random) {
            uint value = 0u;

            random.NextBytes(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1)));

            // Fills a uint with 32 random bits, shifts them to bits 31 to 62 and ORs in Next's 31
            // bits, so the result is always non-negative; e.g. value 1 and Next() 5 give
            // 2147483653.
            return (long)value << 31 | random.Next();
        }
        public static float NextSingle(this Random random) {
            return (float)random.NextDouble();
        }
    }
}
