/*
 * Result that carries one ReadNode. Both constructors set status 200, and the second also sets
 * Node.
 */
namespace Codabix.Web;

public class ReadNodeResult : WebResult
{
    private ReadNode _node;

    public ReadNodeResult()
    {
        Status = 200;
    }

    public ReadNodeResult(ReadNode node) : this()
    {
        Node = node;
    }

    public ReadNode Node { get => _node; set => _node = value; }
}
