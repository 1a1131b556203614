/*
 * Records build metadata on an assembly: a build date, a build number and an optional build
 * identifier. The date string is parsed once in the constructor, when the attribute is
 * instantiated through reflection. All values are read-only afterwards.
 */
namespace System.Reflection {
    [global::System.AttributeUsageAttribute(global::System.AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    internal sealed class AssemblyBuildInfoAttribute : global::System.Attribute {
        private readonly global::System.DateTime buildDate;
        private readonly int buildNumber;
        private readonly string buildId;
        /// <summary>
        /// The date must match one exact format in the invariant culture, or ParseExact throws
        /// FormatException when the attribute is read. RoundtripKind keeps any UTC or local marker
        /// in the parsed DateTime's Kind.
        /// </summary>
        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber) {
            this.buildDate = global::System.DateTime.ParseExact(buildDate, global::StringCache.Get(-1569211269), global::System.Globalization.CultureInfo.InvariantCulture, global::System.Globalization.DateTimeStyles.RoundtripKind);
            this.buildNumber = buildNumber;
        }
        /// <summary>
        /// Chains to the two-argument constructor for date parsing. When that overload is used
        /// directly, buildId stays null.
        /// </summary>
        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId) : this(buildDate, buildNumber) {
            this.buildId = buildId;
        }
        public global::System.DateTime BuildDate {
            get {
                return buildDate;
            }
        }
        public int BuildNumber {
            get {
                return buildNumber;
            }
        }
        public string BuildId {
            get {
                return buildId;
            }
        }
    }
}
