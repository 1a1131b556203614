using Jurassic.Library;

internal sealed class BoxedValue<T> : ObjectInstance, IResultSource<T>
{
    private readonly T r_value;

    public BoxedValue(ObjectInstance r_prototype, T r_initialValue) : base(r_prototype)
    {
        r_value = r_initialValue;
    }

    public T Value => r_value;
}
