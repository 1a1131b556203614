namespace Codabix.Web;

public partial class PathValue
{
    /// <summary>
    /// An empty path that the JSON converter (PathValueJsonConverter) fills.
    /// </summary>
    public PathValue()
    {
    }
}
