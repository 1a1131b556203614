// Singleton (thread safe)
internal sealed partial class CoreServiceCatalog : CodabixServiceProviderBase {
    /// <summary>
    /// Built by the static field initializer, which the runtime runs once per type.
    /// </summary>
    private static readonly CoreServiceCatalog _Instance = new CoreServiceCatalog();
}
