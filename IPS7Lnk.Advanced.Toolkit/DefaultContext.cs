[Preserve]
internal class DefaultContext
{
    private readonly ExceptionFactory exceptionFactory;
    private static readonly DefaultContext Default = new DefaultContext();

    public DefaultContext()
    {
    }

    /// <summary>
    /// exceptionFactory may be null; the parameterless constructor leaves it unset.
    /// </summary>
    public DefaultContext(ExceptionFactory exceptionFactory) : this()
    {
        this.exceptionFactory = exceptionFactory;
    }
}
