using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Read-only view over the given list; changes to the list show through.
/// </summary>
internal sealed class NodeReadOnlyList : ReadOnlyCollection<CallableBlock>
{
    public NodeReadOnlyList(IList<CallableBlock> list) : base(list)
    {
    }
}
