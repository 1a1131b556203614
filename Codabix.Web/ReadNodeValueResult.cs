/*
 * Result that pairs a node Id with its NodeValue.
 */
namespace Codabix.Web;

public partial class ReadNodeValueResult : WebResult
{
    private NodeValue _value;
    private string _id;

    public ReadNodeValueResult()
    {
        Status = 200;
    }

    /// <summary>
    /// Chains to the parameterless constructor, so status 200 is set before Id and Value.
    /// </summary>
    public ReadNodeValueResult(string id, NodeValue value) : this()
    {
        Id = id;
        Value = value;
    }

    public string Id { get => _id; set => _id = value; }

    public NodeValue Value { get => _value; set => _value = value; }
}
