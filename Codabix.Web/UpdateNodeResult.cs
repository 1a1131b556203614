/*
 * Per-node update result that defaults to status 200 and records the id.
 */
namespace Codabix.Web;

public class UpdateNodeResult : WebResult
{
    private readonly string _id;

    public UpdateNodeResult()
    {
        Status = 200;
    }

    public UpdateNodeResult(string id) : this()
    {
        _id = id;
    }

    public string Id => _id;
}
