/*
 * Result carrying a deleted node's Id; the Id constructor chains to the parameterless one, so
 * Status is always preset to 200.
 */
namespace Codabix.Web
{
    public class DeleteNodeResult : WebResult
    {
        private readonly string _id;

        public DeleteNodeResult()
        {
            Status = 200;
        }

        public DeleteNodeResult(string id) : this()
        {
            _id = id;
        }

        public string Id
        {
            get { return _id; }
        }
    }
}
