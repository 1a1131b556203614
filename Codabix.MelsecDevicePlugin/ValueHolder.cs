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

    public virtual void SetLayout(T value)
    {
        this.value = value;
    }

    object IBlockValue.GetValue()
    {
        return this.GetValue();
    }

    void IBlockValue.SetLayout(object value)
    {
        this.SetLayout((T)value);
    }

    public ReadOutcome GetDescriptor()
    {
        return this.outcome;
    }

    public void SetLayout(ReadOutcome outcome)
    {
        this.outcome = outcome;
    }
}
