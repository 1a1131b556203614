internal sealed partial class PassThroughHandler : CodabixServiceProviderBase
{
    /// <summary>
    /// Single shared instance, created once when the type is initialized.
    /// </summary>
    private static readonly PassThroughHandler PassThroughInstance = new PassThroughHandler();
}
