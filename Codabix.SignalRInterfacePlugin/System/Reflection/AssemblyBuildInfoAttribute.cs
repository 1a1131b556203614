/*
 * Assembly-level attribute, readable through reflection, that records a build date, a build number
 * and an optional build id.
 */
using System.Reflection;

namespace System.Reflection
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	internal sealed class AssemblyBuildInfoAttribute : Attribute
	{
		private readonly DateTime buildDate;
		private readonly Int32 buildNumber;
		private readonly String buildId;

		public AssemblyBuildInfoAttribute(String buildDate, Int32 buildNumber)
		{
			// ParseExact throws FormatException unless the string matches the given pattern
			// exactly, using invariant culture.
			this.buildDate = DateTime.ParseExact(buildDate, "yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
			this.buildNumber = buildNumber;
		}

		public AssemblyBuildInfoAttribute(String buildDate, Int32 buildNumber, String buildId) : this(buildDate, buildNumber)
		{
			this.buildId = buildId;
		}

		public DateTime BuildDate => this.buildDate;

		public Int32 BuildNumber => this.buildNumber;

		/// <summary>
		/// Null when the two-argument constructor was used.
		/// </summary>
		public String BuildId => this.buildId;
	}
}
