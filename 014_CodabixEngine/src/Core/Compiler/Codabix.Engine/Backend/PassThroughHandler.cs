internal sealed class PassThroughHandler : CodabixServiceProviderBase
{
    private static readonly PassThroughHandler PassThroughInstance = new PassThroughHandler();
}
