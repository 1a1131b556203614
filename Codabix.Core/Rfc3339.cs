namespace Codabix
{
    /// <summary>
    /// Invariant round-trip formats of <see cref="CodabixSerializer"/>.
    /// </summary>
    internal static class Rfc3339
    {
        /// <summary>
        /// RFC 3339 date-time with optional fractional seconds (up to 100 ns) and the time zone ("Z" for UTC, an offset
        /// for local times, none for unspecified); parsed with <see cref="System.Globalization.DateTimeStyles.RoundtripKind"/>.
        /// </summary>
        internal const string FullDateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK";

        /// <summary>
        /// The invariant constant (round-trip) format of a <see cref="System.TimeSpan"/>: [-][d.]hh:mm:ss[.fffffff].
        /// </summary>
        internal const string RoundTripTimeSpanFormat = "c";
    }
}
