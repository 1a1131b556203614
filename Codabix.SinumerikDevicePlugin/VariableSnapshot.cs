/*
 * Copies a variable's type, identity and lengths at construction, so later reads use those fixed
 * values.
 */
using Sinumerik.Advanced;
using Lorvirix;

internal struct VariableSnapshot
{
    private readonly NckVariable _Variable;
    private readonly VariableType _Type;
    private readonly NckIdentity _Identity;
    private readonly int? _Length;
    private readonly int? _StringLength;


    public VariableSnapshot(NckVariable variable)
    {
        Guard.DenyNull(variable, nameof(variable), false);
        _Variable = variable;
        // Initialization runs before the copies, so the stored values are those present after it.
        variable.EnsureInitialized();
        _Type = variable.Type;
        _Identity = variable.Identity;
        _Length = variable.Length;
        _StringLength = variable.StringLength;
    }
}
