/// <summary>
/// Reads a value from a target, or writes one to it, through the Invoke overloads.
/// </summary>
internal interface IDynamicAccessor
{
    object Invoke(object target);

    void Invoke(object target, object value);
}
