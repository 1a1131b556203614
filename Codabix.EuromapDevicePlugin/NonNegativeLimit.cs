/*
 * Range that holds one integer limit. The guard keeps it between 0 and int.MaxValue, so a negative
 * value throws.
 */
using Lorvirix;

internal sealed partial class NonNegativeLimit : RangeBase
{
    private readonly int limit;

    public NonNegativeLimit(int limit)
    {
        Guard.DenyOutOfRange<int>(limit, TextLookup.yg(-715688887), 0, int.MaxValue);
        this.limit = limit;
    }
}
