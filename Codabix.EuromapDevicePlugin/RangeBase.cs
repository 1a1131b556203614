internal partial class RangeBase
{
    private readonly string label = null;
    private int? start = null;
    private int? end = null;

    public RangeBase() => this.label = TextLookup.yg(-715693225);
}
