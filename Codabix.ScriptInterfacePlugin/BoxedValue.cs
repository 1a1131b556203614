/*
 * Script object carrying one value of type T, fixed at construction and exposed through
 * IResultSource<T>.
 */
using Jurassic.Library;

internal sealed class BoxedValue<T> : ObjectInstance, IResultSource<T>
{
    private readonly T value;

    public BoxedValue(ObjectInstance prototype, T initialValue) : base(prototype)
    {
        value = initialValue;
    }

    public T Value => value;
}
