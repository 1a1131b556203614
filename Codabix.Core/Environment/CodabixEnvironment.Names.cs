namespace Codabix.Environment;

public static partial class CodabixEnvironment
{
    /// <summary>
    /// Name of the maker, the first part of the maker's own assembly names ("Lorvirix.*").
    /// </summary>
    public const string CompanyName = "Lorvirix";

    /// <summary>
    /// Name of the software, the first part of its assembly and plugin assembly names ("Codabix.*").
    /// </summary>
    public const string SoftwareName = "Codabix";
}
