using System.Globalization;

namespace System.Reflection;

/// <summary>
///     Provides information about the build of an assembly.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
internal sealed class AssemblyBuildInfoAttribute : Attribute
{
    /// <summary>
    ///     The build date of the assembly.
    /// </summary>
    private readonly DateTime buildDate;

    /// <summary>
    ///     The build number of the assembly.
    /// </summary>
    private readonly int buildNumber;

    /// <summary>
    ///     The identifier of the build.
    /// </summary>
    private readonly string buildId;

    /// <summary>
    ///     Initializes a new instance of the <see cref="AssemblyBuildInfoAttribute" /> class.
    /// </summary>
    /// <param name="buildDate">The build date of the assembly.</param>
    /// <param name="buildNumber">The build number of the assembly.</param>
    public AssemblyBuildInfoAttribute(string buildDate, int buildNumber)
    {
        // The "O" format only accepts round-trip ISO 8601 text. RoundtripKind keeps the zone: a
        // trailing Z gives a UTC value. A mismatch throws FormatException when the attribute is
        // read through reflection, not when compiling.
        this.buildDate = DateTime.ParseExact(buildDate, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        this.buildNumber = buildNumber;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="AssemblyBuildInfoAttribute" /> class.
    /// </summary>
    /// <param name="buildDate">The build date of the assembly.</param>
    /// <param name="buildNumber">The build number of the assembly.</param>
    /// <param name="buildId">The identifier of the build.</param>
    public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId)
        : this(buildDate, buildNumber)
    {
        // Only this overload sets the identifier. With the two-argument form, BuildId stays null.
        this.buildId = buildId;
    }

    /// <summary>
    ///     Gets build date of the assembly.
    /// </summary>
    public DateTime BuildDate => buildDate;

    /// <summary>
    ///     Gets the build number of the assembly.
    /// </summary>
    public int BuildNumber => buildNumber;

    /// <summary>
    ///     Gets the build identifier.
    /// </summary>
    public string BuildId => buildId;
}
