using System;
using System.Globalization;

namespace System.Reflection
{
    /// <summary>
    /// Provides build information for the assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    internal sealed class AssemblyBuildInfoAttribute : Attribute
    {
        private readonly DateTime buildDate;
        private readonly Int32 buildNumber;
        /// <summary>
        /// Stays null when the two-argument constructor is used.
        /// </summary>
        private readonly String buildId;

        /// <summary>
        /// Initalizes a new instance of the <see cref="AssemblyBuildInfoAttribute" /> class.
        /// </summary>
        /// <param name="buildDate">he date the assembly was built.</param>
        /// <param name="buildNumber">he build number.</param>
        /// <remarks>The constructor parses the specified build date with the <see cref="CultureInfo.InvariantCulture"/> and the <see cref="DateTimeStyles.RoundtripKind"/>.</remarks>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="buildDate"/> is <see langword="null" />.</exception>
        /// <exception cref="FormatException">Thrown, if <paramref name="buildDate"/> is not a valid date/time with the culture-specific format information and formatting style.</exception>
        public AssemblyBuildInfoAttribute(String buildDate, Int32 buildNumber)
        {
            // Parsed with an exact pattern: seven fraction digits and an offset such as +01:00 are
            // required, and any other text throws FormatException. Because the offset is parsed,
            // the value is converted to the local time of the machine that reads the attribute.
            // The exception is raised when the attribute is read through reflection, not at build
            // time.
            this.buildDate = DateTime.ParseExact(buildDate, "yyyy-MM-ddTHH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            this.buildNumber = buildNumber;
        }

        /// <summary>
        /// Initalizes a new instance of the <see cref="AssemblyBuildInfoAttribute" /> class.
        /// </summary>
        /// <param name="buildDate">he date the assembly was built.</param>
        /// <param name="buildNumber">he build number.</param>
        /// <param name="buildId">The build identifier.</param>
        /// <remarks>The constructor parses the specified build date with the <see cref="CultureInfo.InvariantCulture"/> and the <see cref="DateTimeStyles.RoundtripKind"/>.</remarks>
        /// <exception cref="ArgumentNullException">Thrown, if <paramref name="buildDate"/> is <see langword="null" />.</exception>
        /// <exception cref="FormatException">Thrown, if <paramref name="buildDate"/> is not a valid date/time with the culture-specific format information and formatting style.</exception>
        public AssemblyBuildInfoAttribute(String buildDate, Int32 buildNumber, String buildId) : this(buildDate, buildNumber)
        {
            // The chained constructor parses the date first, so a bad date throws before the
            // identifier is stored.
            this.buildId = buildId;
        }

        /// <summary>
        /// Gets the date the assembly was built.
        /// </summary>
        public DateTime BuildDate
        {
            get { return buildDate; }
        }

        /// <summary>
        /// Gets the build number.
        /// </summary>
        public Int32 BuildNumber
        {
            get { return buildNumber; }
        }

        /// <summary>
        /// Gets the build identifier.
        /// </summary>
        public String BuildId
        {
            get { return buildId; }
        }
    }
}
