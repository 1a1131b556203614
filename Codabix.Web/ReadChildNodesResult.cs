/*
 * Pageable child-node result whose status starts at 200.
 */
namespace Codabix.Web;

public partial class ReadChildNodesResult : PageableReadNodesResult
{
    public ReadChildNodesResult()
    {
        Status = 200;
    }
}
