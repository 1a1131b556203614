/*
 * An assembly-level attribute that carries build metadata: a build date, a build number and an
 * optional build identifier, exposed as read-only properties.
 */
using System.Globalization;

namespace System.Reflection;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
internal sealed class AssemblyBuildInfoAttribute : Attribute
{
	private readonly DateTime buildDate;
	private readonly int buildNumber;
	private readonly string? buildId;

	public AssemblyBuildInfoAttribute(string buildDate, int buildNumber)
	{
		// The date must be in round-trip "o" format, and RoundtripKind keeps its UTC or local
		// kind; any other text throws a FormatException.
		this.buildDate = DateTime.ParseExact(buildDate, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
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
