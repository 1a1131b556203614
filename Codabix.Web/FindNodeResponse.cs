/*
 * Response wrapping one FindNodeResult that is set through the constructor.
 */
namespace Codabix.Web
{
    public partial class FindNodeResponse : WebResponse<FindNodeResult>
    {
        public FindNodeResponse(FindNodeResult result)
        {
            Result = result;
        }
    }
}
