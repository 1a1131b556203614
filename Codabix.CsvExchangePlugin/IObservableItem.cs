/// <summary>
/// Contract for a named item with byte content, a size, existence checks and value-changed handlers
/// that receive FileContentEventArgs. ObservableItemBase implements the handler and name
/// bookkeeping and leaves the storage operations abstract.
/// </summary>
internal interface IObservableItem
{
    void AddValueChangedHandler(Codabix.EventHandler<IObservableItem, FileContentEventArgs> handler);

    void RemoveValueChangedHandler(Codabix.EventHandler<IObservableItem, FileContentEventArgs> handler);

    string GetName();

    void SetName(string name);

    bool Exists(string? path);

    long GetSize();

    void SetLocation(string? location);

    void CopyTo(string source, string? target);

    byte[] ReadBytes();

    void WriteBytes(byte[] data, bool append, byte[]? prefix);

    void SetEnabled(bool enabled);

    void Refresh();
}
