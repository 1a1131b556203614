namespace Codabix.Web;

public partial class NodeValue
{
    /// <summary>
    /// An empty value that the JSON converter (NodeValueJsonConverter) and HistoryNodeValue fill.
    /// </summary>
    public NodeValue()
    {
    }
}
