internal sealed class BackupServiceCatalog : CodabixServiceProviderBase
{
    private static readonly BackupServiceCatalog defaultInstance = new BackupServiceCatalog();
}
