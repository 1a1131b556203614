internal sealed partial class PatternSource : Record
{
    private readonly NamePattern m_pattern;

    /// <summary>
    /// Stores the pattern as given; null is not rejected here.
    /// </summary>
    public PatternSource(NamePattern pattern)
    {
        this.m_pattern = pattern;
    }
}
