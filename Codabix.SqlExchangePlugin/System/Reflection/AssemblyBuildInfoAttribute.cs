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
      // The text must match the format exactly, with seven fractional-second digits. Otherwise
      // ParseExact throws, which surfaces when the assembly's attributes are read.
      this.buildDate = DateTime.ParseExact(buildDate, "yyyy-MM-ddTHH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
      this.buildNumber = buildNumber;
    }

    public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId) : this(buildDate, buildNumber)
    {
      // With the two-argument constructor, BuildId stays null.
      this.buildId = buildId;
    }

    /// <summary>
    /// Gets the date when the assembly was compiled.
    /// </summary>
    public DateTime BuildDate => buildDate;

    /// <summary>
    /// Gets the build number.
    /// </summary>
    public int BuildNumber => buildNumber;

    /// <summary>
    /// Gets the build ID.
    /// </summary>
    public string? BuildId => buildId;
  }
}
