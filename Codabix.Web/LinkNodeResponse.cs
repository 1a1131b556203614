/*
 * Wraps a LinkNodeResult in a response. The result reports Status 200 and exposes only the
 * read-only Id given at construction.
 */
namespace Codabix.Web;

public partial class LinkNodeResponse : WebResponse<LinkNodeResult>
{
    public LinkNodeResponse(LinkNodeResult result)
    {
        Result = result;
    }
}

public class LinkNodeResult : WebResult
{
    private readonly string id;
    
    public LinkNodeResult(string id)
    {
        Status = 200;
        this.id = id;
    }

    public string Id => id;
}
