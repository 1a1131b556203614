using System.Text;

internal sealed partial class ContentBlock
{
    private readonly byte[] data;
    private readonly Encoding encoding;
    private readonly HeaderRecord header;

    private ContentBlock(byte[] data, Encoding encoding, HeaderRecord header)
    {
        Guard.NotNull(data, ResourceStrings.GetString(-1055687355), false);
        Guard.NotNull(encoding, ResourceStrings.GetString(-1055691565), false);
        Guard.NotNull(header, ResourceStrings.GetString(-1055691998), false);

        this.data = data;
        this.encoding = encoding;
        this.header = header;
    }
}
