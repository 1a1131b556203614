using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Codabix.Threading.Utils
{
    /// <summary>
    /// Provides utilities to retrieve timestamps.
    /// </summary>
    public static class CodabixTimeUtils
    {
        /// <summary>
        /// Determines if unbiased time is supported.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly bool isUnbiasedTimeSupported;

        /// <summary>
        /// Initializes the static state of <see cref="CodabixTimeUtils"/>.
        /// </summary>
        static CodabixTimeUtils()
        {
            if (System.OperatingSystem.IsWindows())
            {
                try
                {
                    if (NativeMethods.QueryUnbiasedInterruptTime(out _))
                    {
                        isUnbiasedTimeSupported = true;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the current 100-nanosecond tick count.
        /// </summary>
        /// <param name="unbiased">Specifies whether wall-clock time should be ignored. <see langword="true"/> to ignore time spend during OS sleep. Optional.</param>
        /// <returns>The current 100-nanosecond tick count.</returns>
        public static long GetTimestampTicks(bool unbiased = false)
        {
            if (unbiased && System.OperatingSystem.IsWindows() && isUnbiasedTimeSupported)
            {
                if (!NativeMethods.QueryUnbiasedInterruptTime(out var time))
                {
                    throw new InvalidOperationException();
                }

                return time;
            }

            return (long)((double)TimeSpan.TicksPerSecond * (ulong)System.Diagnostics.Stopwatch.GetTimestamp() / (ulong)System.Diagnostics.Stopwatch.Frequency);
        }

        /// <summary>
        /// Contains all Kernel32.dll imports.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("kernel32.dll", ExactSpelling = true)]
            public static extern bool QueryUnbiasedInterruptTime(out long time);
        }
    }
}
