using System.Globalization;

namespace System.Reflection
{
    /// <summary>
    /// Specifies build infos for the marked assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    internal sealed class AssemblyBuildInfoAttribute : Attribute
    {
        /// <summary>
        /// Contains the date of the build.
        /// </summary>
        private readonly DateTime buildDate;

        /// <summary>
        /// Contains the build-number.
        /// </summary>
        private readonly int buildNumber;

        /// <summary>
        /// Contains the build-id.
        /// </summary>
        private readonly string buildId;

        /// <summary>
        /// Initializes an instance of the <see cref="AssemblyBuildInfoAttribute"/> class.
        /// </summary>
        /// <param name="buildDate">The date-string.</param>
        /// <param name="buildNumber">The build-number.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="buildDate"/> is <see langword="null"/>.</exception>
        /// <exception cref="FormatException">When <paramref name="buildDate"/> is not valid.</exception>
        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber)
        {
            // The whole string must match the pattern exactly: eight date digits, a literal T, six
            // time digits and a literal Z, read with the invariant culture; a null string throws
            // ArgumentNullException and any other shape throws FormatException.
            this.buildDate = DateTime.ParseExact(buildDate, "yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // With this constructor buildId is never assigned, so BuildId returns null.
            this.buildNumber = buildNumber;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="AssemblyBuildInfoAttribute"/> class.
        /// </summary>
        /// <param name="buildDate">The date-string.</param>
        /// <param name="buildNumber">The build-number.</param>
        /// <param name="buildId">The build-id.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="buildDate"/> is <see langword="null"/>.</exception>
        /// <exception cref="FormatException">When <paramref name="buildDate"/> is not valid.</exception>
        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId)
            : this(buildDate, buildNumber)
        {
            // The chained constructor parses the date first, so an invalid date throws before the
            // id is stored.
            this.buildId = buildId;
        }

        /// <summary>
        /// Gets the build-date.
        /// </summary>
        public DateTime BuildDate
        {
            get => buildDate;
        }

        /// <summary>
        /// Gets the build-number.
        /// </summary>
        public int BuildNumber
        {
            get => buildNumber;
        }

        /// <summary>
        /// Gets the build-id.
        /// </summary>
        public string BuildId
        {
            get => buildId;
        }
    }
}
