/*
 * Assembly-level attribute that records build metadata, and parses the build date string when the
 * attribute is constructed.
 */
namespace System.Reflection {
    using System.Globalization;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    internal sealed class AssemblyBuildInfoAttribute : Attribute {
        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber) {
            // ParseExact throws a FormatException unless the string matches the format exactly.
            // RoundtripKind keeps the UTC or local kind stated in the string.
            this.BuildDate = DateTime.ParseExact(buildDate, StringCache.bg(1449993258), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            this.BuildNumber = buildNumber;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so the date is parsed in both cases. Without
        /// this overload, BuildId stays null.
        /// </summary>
        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId) : this(buildDate, buildNumber) {
            this.BuildId = buildId;
        }

        public DateTime BuildDate { get; }

        public int BuildNumber { get; }

        public string? BuildId { get; }
    }
}
