using Codabix.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Codabix;

/// <summary>
/// Base of the writers that plugins register on nodes (level 0 for devices, see <see cref="ICodabixNodeWriter.Level"/>).
/// </summary>
public abstract class CodabixNodeWriter : ICodabixNodeWriter
{
    protected CodabixNodeWriter()
        : this(0)
    {
    }

    protected CodabixNodeWriter(int level) =>
        this.level = level;

    public int Level => this.level;

    public abstract Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> valueTuples);

    public virtual IReadOnlyList<bool> SelectNodesToHandle(IReadOnlyList<ICodabixNode> nodes) =>
        nodes.SelectList(_ => true);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int level;
}
