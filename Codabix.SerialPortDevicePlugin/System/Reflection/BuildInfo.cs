using System.Reflection;

namespace System.Reflection
{
	/// <summary>
	/// One instance per assembly at most.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	internal sealed class AssemblyBuildInfoAttribute : Attribute
	{
		/// <summary>
		/// Set only by the constructors, so the values cannot change after the attribute is
		/// created.
		/// </summary>
		private readonly DateTime buildDate;
		private readonly int buildNumber;
		private readonly string buildId;

		/// <summary>
		/// Initializes a new instance of the <c cref="T:AssemblyBuildInfoAttribute" />.
		/// </summary>
		/// <param name="buildDate">The build date as string in format "yyyy-MM-ddTHH:mm:ss.fffffffZ".</param>
		/// <param name="buildNumber">The build number. The build number for a project type build / configuration is one higher than the build number of the previous build.</param>
		public AssemblyBuildInfoAttribute(string buildDate, int buildNumber)
		{
			// Throws FormatException unless the string matches exactly, including seven fraction
			// digits and the trailing Z; RoundtripKind keeps the value in UTC rather than
			// converting it to local time.
			this.buildDate = DateTime.ParseExact(buildDate, "yyyy-MM-ddTHH:mm:ss.fffffffZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);

			this.buildNumber = buildNumber;
		}

		/// <summary>
		/// Initializes a new instance of the <c cref="T:AssemblyBuildInfoAttribute" />.
		/// </summary>
		/// <param name="buildDate">The build date as string in format "yyyy-MM-ddTHH:mm:ss.fffffffZ".</param>
		/// <param name="buildNumber">The build number. The build number for a project type build / configuration is one higher than the build number of the previous build.</param>
		/// <param name="buildId">The build identifier.</param>
		public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId) : this(buildDate, buildNumber)
		{
			// Stays null when the two-argument constructor is used.
			this.buildId = buildId;
		}

		/// <summary>
		/// Gets the build date.
		/// </summary>
		public DateTime BuildDate => this.buildDate;

		/// <summary>
		/// Gets the build number. The build number for a project type build / configuration is one higher than the build number of the previous build.
		/// </summary>
		public int BuildNumber => this.buildNumber;

		/// <summary>
		/// Gets the build identifier.
		/// </summary>
		public string BuildId => this.buildId;
	}
}
