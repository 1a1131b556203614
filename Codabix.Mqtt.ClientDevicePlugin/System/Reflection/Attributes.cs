/*
 * Defines an assembly-level attribute that carries a build date, build number and optional build
 * id, parsing the date once when the attribute is constructed.
 */
using System.Globalization;

namespace System.Reflection {
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    internal sealed class AssemblyBuildInfoAttribute
        : Attribute
    {
        private const string BuildDateFormat = "BUILD_DATE_FORMAT";

        private readonly DateTime buildDate;
        private readonly int buildNumber;
        /// <summary>
        /// Stays null when the two-argument constructor is used.
        /// </summary>
        private readonly string? buildId;

        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber)
        {
            // Parsing uses the invariant culture and the pattern in BuildDateFormat; a
            // non-matching string throws FormatException when the attribute is instantiated, and
            // RoundtripKind keeps any zone marker in the DateTime's Kind.
            this.buildDate = DateTime.ParseExact(buildDate, BuildDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            this.buildNumber = buildNumber;
        }

        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId)
            : this(buildDate, buildNumber)
        {
            this.buildId = buildId;
        }

        public DateTime BuildDate => buildDate;

        public int BuildNumber => buildNumber;

        public string? BuildId => buildId;
    }
}
