using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Represents a read-only list of operand defaults.
/// </summary>
internal sealed class OperandDefaultReadOnlyList : ReadOnlyCollection<OperandDefault>
{
    public OperandDefaultReadOnlyList(IList<OperandDefault> list)
        : base(list)
    {
    }
}
