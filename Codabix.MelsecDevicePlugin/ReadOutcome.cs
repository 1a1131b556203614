internal sealed partial class ReadOutcome
{
    /// <summary>
    /// The channel worker treats a null exception as a successful read.
    /// </summary>
    private readonly ProtocolException exception;

    public ReadOutcome(ProtocolException exception)
    {
        this.exception = exception;
    }
}
