/*
 * Wraps one process-wide Random behind a lock so any thread can draw values from it, forwarding
 * each call to the matching RandomExtensions or Random method. Create hands out independent Random
 * instances whose seeds come from that shared generator, which lets callers such as RandomString
 * draw values without taking this lock each time.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lorvirix {
    [SuppressMessage("ReSharper", "MemberHidesStaticFromOuterClass", Justification = "This is safe for the defined usage in the methods")]
    public class Randomizer {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Random random;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly object syncRoot;

        /// <summary>
        /// Both fields are set once, before the type is first used; the shared Random uses the
        /// default seed.
        /// </summary>
        static Randomizer() {
            random = new Random();
            syncRoot = new object();
        }

        public static Random Create() {
            lock (syncRoot) {
                // Each call consumes one value from the shared generator, a non-negative int, as
                // the new instance's seed.
                return new Random(random.Next());
            }
        }
        public static byte NextByte() {
            lock (syncRoot) {
                return random.NextByte();
            }
        }
        public static byte NextByte(byte maxValue) {
            lock (syncRoot) {
                return random.NextByte(maxValue);
            }
        }
        public static byte NextByte(byte minValue, byte maxValue) {
            lock (syncRoot) {
                return random.NextByte(minValue, maxValue);
            }
        }
        public static short NextInt16() {
            lock (syncRoot) {
                return random.NextInt16();
            }
        }
        public static short NextInt16(short maxValue) {
            lock (syncRoot) {
                return random.NextInt16(maxValue);
            }
        }
        public static short NextInt16(short minValue, short maxValue) {
            lock (syncRoot) {
                return random.NextInt16(minValue, maxValue);
            }
        }
        public static int NextInt32() {
            lock (syncRoot) {
                return random.NextInt32();
            }
        }
        public static int NextInt32(int maxValue) {
            lock (syncRoot) {
                return random.NextInt32(maxValue);
            }
        }
        public static int NextInt32(int minValue, int maxValue) {
            lock (syncRoot) {
                return random.NextInt32(minValue, maxValue);
            }
        }
        public static long NextInt64() {
            lock (syncRoot) {
                // Consumes two draws from the shared generator, NextBytes and then Next, under the
                // same lock, so no other thread's draw falls between them.
                return random.NextInt64();
            }
        }
        public static float NextSingle() {
            lock (syncRoot) {
                return random.NextSingle();
            }
        }
    }
}
