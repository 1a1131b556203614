/*
 * Builds strings of a requested length from 62 digits and ASCII letters, each picked independently
 * using the class's own Random seeded by Randomizer.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Lorvirix {
    public class RandomString {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly char[] characters = "9876543210ZYXWVUTSRQPONMLKJIHGFEDCBAzyxwvutsrqponmlkjihgfedcba".ToCharArray();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object lockObject;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Random random;

        public RandomString() {
            this.random = Randomizer.Create();

            this.lockObject = new object();
        }

        public string GetString(int length) {
            StringBuilder text = new StringBuilder();

            // The lock serialises use of the shared Random, which is not thread-safe; a length of
            // zero or less returns an empty string.
            lock (this.lockObject) {
                for (int i = 0; i < length; i++) {
                    text.Append(characters[random.Next(characters.Length)]);
                }
            }
            return text.ToString();
        }
    }
}
