namespace Codabix.Web;

public class FindNodesResponse : WebResponse<FindNodesResult>
{
    public FindNodesResponse(FindNodesResult result)
    {
        Result = result;
    }
}

public class FindNodesResult : PageableReadNodesResult
{
    public FindNodesResult()
    {
        Status = 200;
    }
}
