/*
 * Wraps a FindNodesResult in a response, and each new result starts with Status 200.
 */
namespace Codabix.Web;

public partial class FindNodesResponse : WebResponse<FindNodesResult>
{
    public FindNodesResponse(FindNodesResult result)
    {
        Result = result;
    }
}

public partial class FindNodesResult : PageableReadNodesResult
{
    public FindNodesResult()
    {
        Status = 200;
    }
}
