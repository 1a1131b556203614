// Singleton (thread safe)
internal sealed partial class DefaultDeserializer : CodabixServiceProviderBase {
    /// <summary>
    /// Built by the static field initializer, which the runtime runs once per type.
    /// </summary>
    private static readonly DefaultDeserializer _Instance = new DefaultDeserializer();
}
