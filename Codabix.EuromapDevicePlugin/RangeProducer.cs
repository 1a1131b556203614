/*
 * Holds a source, a provider that maps integers to names, bounds within 0 to 10000, an optional
 * log action, and a shared encoding with exception fallbacks.
 */
using System;

internal sealed partial class RangeProducer
{
    private readonly CsvSource source;

    private readonly Func<int, string> nameProvider;
    private readonly int minimum;
    private readonly int maximum;

    private readonly Action<string> log = null;

    public RangeProducer(CsvSource source, Func<int, string> nameProvider, int minimum = 0, int maximum = 10000, Action<string> log = null)
    {
        Lorvirix.Guard.DenyNull(source, TextLookup.yg(-715687873));

        // Both bounds must lie in 0 to 10000, and minimum must be strictly below maximum. For
        // example, (0, 10000) passes and (5, 5) throws ArgumentException. The name provider is not
        // checked.
        if (minimum < 0 || minimum > 10000)
            throw new ArgumentOutOfRangeException(TextLookup.yg(-715687896));
        if (maximum < 0 || maximum > 10000)
            throw new ArgumentOutOfRangeException(TextLookup.yg(-715687899));
        if (minimum >= maximum)
            throw new ArgumentException(TextLookup.yg(-715687918));

        this.source = source;
        this.nameProvider = nameProvider;
        this.minimum = minimum;
        this.maximum = maximum;
        this.log = log;
    }

    /// <summary>
    /// The exception fallbacks make encoding or decoding an unrepresentable character throw instead
    /// of substituting a replacement.
    /// </summary>
    private static readonly System.Text.Encoding StrictEncoding = System.Text.Encoding.GetEncoding(TextLookup.yg(-715686952), new System.Text.EncoderExceptionFallback(), new System.Text.DecoderExceptionFallback());
}
