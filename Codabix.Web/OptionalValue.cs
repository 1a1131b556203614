/*
 * Holds a value plus a flag saying whether one was set, so an explicitly set null or default
 * differs from none.
 */
using System.Diagnostics.CodeAnalysis;

internal struct OptionalValue<T>
{
    private bool hasValue;
    [MaybeNull]
    [AllowNull]
    private T value;

    public bool HasValue() => hasValue;

    [return: MaybeNull]
    public T GetValue() => value;

    public void SetValue( [AllowNull] T value ) {
        this.value = value;
        hasValue = true;
    }

    public void Clear() {
        hasValue = false;
        value = default;
    }
}
