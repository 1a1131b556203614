/*
 * Fixed time ranges numbered 0 to 6, from Today to LastYear.
 */
namespace Codabix.Web;

public enum PredefinedTimeRange
{
    Today = 0
    , LastMinute = 1
    , LastHour = 2
    , LastDay = 3
    , LastWeek = 4
    , LastMonth = 5
    , LastYear = 6
}
