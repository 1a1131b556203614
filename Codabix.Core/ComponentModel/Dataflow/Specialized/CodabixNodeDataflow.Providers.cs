using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Codabix.ComponentModel.Dataflow.Specialized
{
    public partial class CodabixNodeDataflow
    {
        private sealed partial class NodeWriterDataProvider
        {
            private long NextRequestId() => Interlocked.Increment(ref requestId);

            /// <summary>
            /// Values whose source is a dataflow source (the read side of a dataflow) come from the device;
            /// they are not sent back into the dataflow but left to the next writer in the chain (null status).
            /// </summary>
            private Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteWithSourceAsync(CodabixWriteNodeValueTuple[] values)
                => Task.FromResult<IReadOnlyList<CodabixNodeValueStatus?>>(new CodabixNodeValueStatus?[values.Length]);

            /// <summary>
            /// All other values are offered to the dataflow as one write request; its consumer responds with a status per value.
            /// </summary>
            private async Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteWithoutSourceAsync(CodabixWriteNodeValueTuple[] values)
            {
                if (values.Length == 0)
                    return Array.Empty<CodabixNodeValueStatus?>();

                var request = new CodabixNodeRequest.WriteValues(NextRequestId(), values, CancelToken);
                if (!Offer(request))
                {
                    CodabixNodeValueStatus? status = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, "The dataflow does not accept write requests.");
                    return values.Select(value => status).ToArray();
                }

                return await request.Completion.WaitAsync(CancelToken).ConfigureAwait(false);
            }

            /// <summary>
            /// Puts the statuses of the parts back at the indices of the values they were written for.
            /// </summary>
            private static IReadOnlyList<CodabixNodeValueStatus?> Combine(params (int[] Indices, IReadOnlyList<CodabixNodeValueStatus?> Statuses)[] parts)
            {
                var result = new CodabixNodeValueStatus?[parts.Sum(part => part.Indices.Length)];
                foreach (var (indices, statuses) in parts)
                {
                    for (var i = 0; i < indices.Length && i < statuses.Count; i++)
                        result[indices[i]] = statuses[i];
                }

                return result;
            }
        }

        private sealed partial class Subscription
        {
            private long NextRequestId() => Interlocked.Increment(ref requestId);
        }
    }
}
