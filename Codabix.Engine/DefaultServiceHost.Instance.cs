internal sealed partial class DefaultServiceHost : CodabixServiceProviderBase
{
    /// <summary>
    /// Single shared instance, created by the static initializer before first use.
    /// </summary>
    private static readonly DefaultServiceHost instance = new DefaultServiceHost();
}
