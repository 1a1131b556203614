/*
 * Assembly-level attribute recording a build's date, number and optional id, allowed once per
 * assembly and not inherited, exposed through read-only properties.
 */
namespace System.Reflection
{
    [AttributeUsage(AttributeTargets.Assembly,
        AllowMultiple = false, Inherited = false)]
    internal sealed class AssemblyBuildInfoAttribute : Attribute
    {
        private readonly DateTime buildDate;
        private readonly int buildNumber;
        private readonly string buildId;

        public AssemblyBuildInfoAttribute(
            string buildDate, int buildNumber)
        {
            // ParseExact throws if the text deviates from the pattern; RoundtripKind keeps the
            // DateTime kind implied by the trailing K, and the invariant culture removes locale
            // dependence.
            this.buildDate =
                DateTime.ParseExact(buildDate,
                    "yyyyMMddTHHmmss.fffffffK",
                    global::System.Globalization.CultureInfo.InvariantCulture,
                    global::System.Globalization.DateTimeStyles.RoundtripKind);

            this.buildNumber = buildNumber;
        }

        /// <summary>
        /// Chains to the two-argument constructor so the date is parsed identically; without this
        /// overload BuildId stays null.
        /// </summary>
        public AssemblyBuildInfoAttribute(
            string buildDate, int buildNumber, string buildId) :
                this(buildDate, buildNumber)
        {
            this.buildId = buildId;
        }

        public DateTime BuildDate => this.buildDate;

        public int BuildNumber => this.buildNumber;

        public string BuildId => this.buildId;
    }
}
