namespace Codabix.Collections.Specialized;

/// <summary>
/// Strings of <see cref="CodabixWeakSet{T}"/> and <see cref="CodabixWeakTable{TKey, TValue}"/>.
/// </summary>
internal static class Resources
{
    /// <summary>
    /// Parameter name of the element or key checked against null.
    /// </summary>
    internal const string ParameterCannotBeNull = "value";

    /// <summary>
    /// Parameter name reported when the value creation callback returned null.
    /// </summary>
    internal const string GetValue_ValueCannotBeNull = "createValueCallback";

    internal const string CodabixWeakSet_ElementAlreadyInSet = "The element is already in the set.";

    internal const string CodabixWeakTable_ElementAlreadyRegistered = "An element with the same key is already registered.";
}
