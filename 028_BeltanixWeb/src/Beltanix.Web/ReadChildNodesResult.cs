namespace Beltanix.Web;

public class ReadChildNodesResult : PageableReadNodesResult
{
    public ReadChildNodesResult()
    {
        Status = 200;
    }
}
