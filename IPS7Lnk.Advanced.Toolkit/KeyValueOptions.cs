using System.Collections.Generic;

[Preserve]
internal sealed class KeyValueOptions : DefaultContext
{
    private readonly KeyValuePair<string, object>[] options;

    /// <summary>
    /// Passes a null exception factory. The options array is stored as given, not copied.
    /// </summary>
    public KeyValueOptions(params KeyValuePair<string, object>[] options) : this(null, options)
    {
    }

    public KeyValueOptions(ExceptionFactory exceptionFactory, params KeyValuePair<string, object>[] options) : base(exceptionFactory)
    {
        this.options = options;
    }
}
