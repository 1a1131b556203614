using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Codabix.Handlers.RestJsonInterface
{
    public static partial class RestJsonInterface
    {
        /// <summary>
        /// The depth limit of a browse/read request (the "depth" key; <see langword="null"/> = unlimited).
        /// </summary>
        private struct DepthLimit
        {
            public int? Limit;
        }

        /// <summary>
        /// The nodes whose values are read for a request (the node and its descendants up to the depth limit).
        /// </summary>
        private struct ChildCollector
        {
            public List<ICodabixNode> Children;
        }

        /// <summary>
        /// Loads the stored (history) values of a node within the node store's execution context.
        /// </summary>
        private sealed class NodeValueReader
        {
            public IEnumerable<CodabixStoredNodeValue> StoredValues;
            public List<CodabixStoredNodeValue> LoadedValues;

            public Task LoadValuesAsync()
            {
                this.LoadedValues = this.StoredValues.ToList();
                return Task.CompletedTask;
            }
        }
    }
}
