using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Represents a read-only list of operand defaults.
/// </summary>
internal sealed class HeReadOnlyList : ReadOnlyCollection<OperandDefault>
{
    public HeReadOnlyList(IList<OperandDefault> list)
        : base(list)
    {
    }
}
