// Singleton (thread safe)
internal sealed class CoreServiceCatalog : CodabixServiceProviderBase {
    private static readonly CoreServiceCatalog _Instance = new CoreServiceCatalog();
}
