/// <summary>
/// Base block value that keeps a layout, a typed value and the outcome of the last read. The
/// object-typed IBlockValue methods forward to the virtual typed methods, so overrides such as
/// those in ValueArray also apply to untyped access. The cast in the untyped SetValue throws when
/// the value has another type.
/// </summary>
internal abstract class ValueHolder<T> : ITypedBlockValue<T>, IBlockValue, IDescriptorProvider
{
    private readonly BlockLayout layout;

    private T value;

    private ReadOutcome outcome;

    private protected ValueHolder(BlockLayout layout, T value)
    {
        this.layout = layout;
        this.value = value;
    }

    public BlockLayout GetLayout()
    {
        return this.layout;
    }

    public virtual T GetValue()
    {
        return this.value;
    }

    public virtual void SetValue(T value)
    {
        this.value = value;
    }

    object IBlockValue.GetValue()
    {
        return this.GetValue();
    }

    void IBlockValue.SetValue(object value)
    {
        this.SetValue((T)value);
    }

    public ReadOutcome GetOutcome()
    {
        return this.outcome;
    }

    public void SetOutcome(ReadOutcome outcome)
    {
        this.outcome = outcome;
    }
}
