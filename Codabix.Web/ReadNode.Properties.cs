namespace Codabix.Web;

public partial class ReadNode
{
    /// <summary>
    /// The name of the property a <see cref="NodePropertyEnum"/> selects.
    /// </summary>
    private static string PropertyNameOf(NodePropertyEnum property) => property switch
    {
        NodePropertyEnum.precision => nameof(Format),
        NodePropertyEnum.historyOption => nameof(HistoryOptions),
        _ => property.ToString().FirstCharToUpper(),
    };
}
