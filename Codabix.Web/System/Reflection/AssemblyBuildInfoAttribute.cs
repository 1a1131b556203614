/*
 * Assembly-level attribute recording a build date, a build number and an optional build
 * identifier, which are read back through get-only properties. The date string is parsed once in
 * the constructor, so a malformed value fails when the attribute is constructed.
 */
using System.Reflection;

namespace System.Reflection
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    internal sealed class AssemblyBuildInfoAttribute : Attribute
    {
        private readonly DateTime buildDate;
        private readonly int buildNumber;
        private readonly string? buildId;

        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber)
        {
            // Expects the invariant sortable pattern yyyy-MM-ddTHH:mm:ss; any other shape makes
            // ParseExact throw a FormatException.
            this.buildDate = DateTime.ParseExact(buildDate, "s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
            this.buildNumber = buildNumber;
        }

        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId) : this(buildDate, buildNumber)
        {
            this.buildId = buildId;
        }

        public DateTime BuildDate {
            get {
                return buildDate;
            }
        }

        public int BuildNumber {
            get {
                return buildNumber;
            }
        }

        public string? BuildId {
            get {
                return buildId;
            }
        }
    }
}
