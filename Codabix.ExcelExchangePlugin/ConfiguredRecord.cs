internal sealed partial class ConfiguredRecord : ExcelFileBase
{
    private readonly SftpSource Source;

    public ConfiguredRecord(SftpSource source, string name, string localPath, string remotePath)
        : base(name, localPath, remotePath)
    {
        Source = source;
    }
}
