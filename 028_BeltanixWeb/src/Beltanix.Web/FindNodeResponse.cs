namespace Beltanix.Web
{
    public class FindNodeResponse : WebResponse<FindNodeResult>
    {
        public FindNodeResponse(FindNodeResult result)
        {
            Result = result;
        }
    }
}
