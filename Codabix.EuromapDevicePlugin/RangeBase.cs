internal partial class RangeBase
{
    private readonly string label = null;
    private int? samples = null;
    private int? sessions = null;

    /// <summary>
    /// Samples and sessions start as null. Every instance gets the same looked-up label.
    /// </summary>
    public RangeBase() => this.label = TextLookup.yg(-715693225);
}
