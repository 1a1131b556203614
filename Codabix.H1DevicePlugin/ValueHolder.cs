using System;

/// <summary>What a read or write job of the H1 transport ended with: the error of the job, or none.</summary>
internal sealed class ValueWrapper
{
    private readonly Exception exception;

    public ValueWrapper(Exception exception = null)
    {
        this.exception = exception;
    }

    public Exception GetException() => this.exception;
}

internal interface IDescriptorProvider
{
    ValueWrapper GetDescriptor();
}

/// <summary>A read or write job of the H1 transport: the tag it reads or writes, its data and its outcome.</summary>
internal interface IChannelSource : IDescriptorProvider
{
    H1Tag GetTag();

    object GetData();

    void SetData(object value);

    void ApplyDescriptor(ValueWrapper descriptor);
}

internal interface IValueHolder<T> : IChannelSource
{
    new T GetData();

    void SetData(T value);
}

internal interface IDataCollection
{
    int GetLength();

    object this[int position] { get; }
}

internal interface IIndexedList<T>
{
    int GetLength();

    T this[int position] { get; }
}

internal class ValueHolder<T> : IValueHolder<T>, IChannelSource, IDescriptorProvider
{
    private T value;
    private ValueWrapper descriptor;

    /// <summary>The tag the job reads or writes.</summary>
    internal H1Tag Tag { get; init; }

    public H1Tag GetTag() => this.Tag;

    public virtual T GetData() => this.value;

    public virtual void SetData(T value)
    {
        this.value = value;
    }

    object IChannelSource.GetData() => this.GetData();

    void IChannelSource.SetData(object value) => this.SetData((T)value);

    public ValueWrapper GetDescriptor() => this.descriptor;

    public void ApplyDescriptor(ValueWrapper descriptor)
    {
        this.descriptor = descriptor;
    }

    public override string ToString() => typeof(T).Name;
}
