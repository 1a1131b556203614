internal abstract partial class DeviceConfig {
    public abstract string GetKey();
    public abstract Uri GetUri();
    public abstract Credentials GetOwner();
    protected abstract DeviceConfig GetRoot();
    /// <summary>
    /// Returns another DeviceConfig for a name and a set of credentials; each subclass defines how
    /// the lookup works.
    /// </summary>
    protected abstract DeviceConfig Resolve(string name, Credentials credentials);
    protected abstract IEnumerable<DeviceConfig> GetChildren();
    protected abstract bool HasChildren();
    protected abstract void Open();
    protected abstract void Close();
    /// <summary>
    /// Content moves in and out as raw byte arrays; this base class fixes no text encoding.
    /// </summary>
    protected abstract byte[] ReadData();
    protected abstract void WriteData(byte[] data, FileWriteMode mode);
}
