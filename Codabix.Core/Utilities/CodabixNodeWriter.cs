/*
 * Answers every write request without writing anything. Each requested node gets the same Bad
 * status back, and the result is ready at once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Codabix.Core.Utilities
{
    internal sealed partial class CodabixNodeWriter : Codabix.CodabixNodeWriter
    {
        private readonly ICodabixNodeService _manager;

        public CodabixNodeWriter(ICodabixNodeService manager)
        {
            this._manager = manager;
        }

        /// <summary>
        /// One shared instance is reused as the status for every entry of every call.
        /// </summary>
        private static readonly CodabixNodeValueStatus BindValuesStatus = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, "The operation does not implement.");
        
        public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> nodeValues)
        {
            // One slot per input tuple, in the same order, so the status at position i belongs to
            // nodeValues[i]; an empty list gives an empty array.
            var array = new CodabixNodeValueStatus?[nodeValues.Count];

            for (var i = 0; i < array.Length; i++)
            {
                array[i] = CodabixNodeWriter.BindValuesStatus;
            }

            // Returned as an already completed task.
            return Task.FromResult<IReadOnlyList<CodabixNodeValueStatus?>>(array);
        }
    }
}
