/*
 * Declares an assembly-level attribute, allowed once per assembly and not inherited. It carries a
 * build date, a build number and an optional build id through read-only properties.
 */
namespace System.Reflection
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    internal sealed class AssemblyBuildInfoAttribute
        : Attribute
    {
        private readonly DateTime buildDate;
        private readonly int buildNumber;
        private readonly string buildId;

#pragma warning disable CA1019 // Define accessors for attribute arguments
#pragma warning disable IDE1006 // Naming Styles

        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber)
        {
            // The text must be in round-trip "O" format. RoundtripKind keeps its Kind, so a
            // trailing Z gives Utc. Other text throws FormatException when the attribute is
            // instantiated.
            this.buildDate = DateTime.ParseExact(
                buildDate,
                "O",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind
            );
            this.buildNumber = buildNumber;
        }

        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId)
            : this(buildDate, buildNumber)
        {
            // BuildId stays null when the two-argument constructor is used.
            this.buildId = buildId;
        }

        public DateTime BuildDate
        {
            get { return this.buildDate; }
        }

        public int BuildNumber
        {
            get { return this.buildNumber; }
        }

        public string BuildId
        {
            get { return this.buildId; }
        }
    }
}
