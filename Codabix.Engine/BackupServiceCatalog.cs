internal sealed partial class BackupServiceCatalog : CodabixServiceProviderBase
{
    /// <summary>
    /// Single shared instance, created once when the type is initialized.
    /// </summary>
    private static readonly BackupServiceCatalog defaultInstance = new BackupServiceCatalog();
}
