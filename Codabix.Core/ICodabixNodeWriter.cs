using Codabix.Collections.Specialized;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Codabix;

/// <summary>
/// Allows to write values in CodaBix.
/// </summary>
public interface ICodabixNodeWriter
{
    /// <summary>
    /// Gets the level of this writer in the execution chain. 0 for devices, 1 for writer/readers, 2 for servers, 3... free in use. Writers with smaller levels returns nodes for writing first.
    /// </summary>
    int Level { get; }

    /// <summary>
    /// Writes multiple nodes with values. The returned list for each node value tuple specifies weather the node can be handled or null to mean that the next writer in the chain is used. Only nodes are used that have a node value containing a path.
    /// </summary>
    /// <param name="valueTuples">The value tuples to be written.</param>
    /// <returns>The task of the value status for each node within a list which contains the same count of entries as the specified value tuples. Use null to mean that the next writer in the chain is used.</returns>
    /// <exception cref="ArgumentNullException">If the specified value tuple list is null.</exception>
    Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> valueTuples);

    /// <summary>
    /// The default implementation selects every node. The returned list is expected to match the
    /// given nodes one to one, so implementers that filter should return false for a node rather
    /// than drop it.
    /// </summary>
    IReadOnlyList<bool> SelectNodesToHandle(IReadOnlyList<ICodabixNode> nodes) => nodes.SelectList(_ => true);
}
