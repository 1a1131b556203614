namespace Codabix.Web;

public partial class TimeRange
{
    /// <summary>
    /// An empty range that <see cref="Of(PredefinedTimeRange)"/> fills.
    /// </summary>
    private TimeRange()
    {
    }
}
