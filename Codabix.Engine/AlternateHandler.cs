internal sealed partial class AlternateHandler : CodabixServiceProviderBase
{
    /// <summary>
    /// Single shared instance, created once when the type is initialized.
    /// </summary>
    private static readonly AlternateHandler AlternateInstance = new AlternateHandler();
}
