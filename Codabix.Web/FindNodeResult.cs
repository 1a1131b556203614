/*
 * Result holding the found ReadNode; both constructors set Status to 200, and the second also sets
 * Node.
 */
namespace Codabix.Web
{
    public class FindNodeResult : WebResult
    {
        private ReadNode _node;

        public FindNodeResult()
        {
            Status = 200;
        }

        public FindNodeResult(ReadNode node) : this()
        {
            Node = node;
        }

        public ReadNode Node
        {
            get { return _node; }
            set { _node = value; }
        }
    }
}
