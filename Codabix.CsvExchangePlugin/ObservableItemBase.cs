internal abstract partial class ObservableItemBase : IObservableItem
{
    /// <summary>
    /// Multicast delegate of the registered handlers; it is null until the first add and becomes
    /// null again after all handlers are removed.
    /// </summary>
    private Codabix.EventHandler<IObservableItem, FileContentEventArgs>? valueChangedHandler;
    /// <summary>
    /// Null until SetName is called; until then, GetName returns null despite its non-nullable
    /// return type.
    /// </summary>
    private string? name;

    public void AddValueChangedHandler(Codabix.EventHandler<IObservableItem, FileContentEventArgs> handler)
    {
        valueChangedHandler += handler;
    }

    public void RemoveValueChangedHandler(Codabix.EventHandler<IObservableItem, FileContentEventArgs> handler)
    {
        valueChangedHandler -= handler;
    }

    public string GetName() => name!;

    public void SetName(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// The default parameter values on these abstract members apply only to calls made through this
    /// class type. Calls made through IObservableItem must pass every argument.
    /// </summary>
    public abstract bool Exists(string? path = null);

    public abstract long GetSize();

    public abstract void SetLocation(string? location = null);

    public abstract void CopyTo(string source, string? target = null);

    public abstract byte[] ReadBytes();

    public abstract void WriteBytes(byte[] data, bool append = false, byte[]? prefix = null);

    public abstract void SetEnabled(bool enabled = false);

    public abstract void Refresh();
}
