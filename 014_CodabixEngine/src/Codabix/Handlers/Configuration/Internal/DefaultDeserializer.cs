// Singleton (thread safe)
internal sealed class DefaultDeserializer : CodabixServiceProviderBase {
    private static readonly DefaultDeserializer _Instance = new DefaultDeserializer();
}
