internal abstract partial class ObservableItemBase
{
    protected void RaiseValueChanged(FileContentEventArgs e) => valueChangedHandler?.Invoke(this, e);
}

internal sealed partial class FileContentEventArgs
{
    public string? FileName => _fileName;

    public byte[]? Content => _content;
}
