/// <summary>
/// Int enum of six comparison kinds, from Equals at 0 through LessThanOrEquals at 5.
/// </summary>
internal enum Kind : int
{
    Equals = 0, NotEquals = 1, GreaterThan = 2, LessThan = 3, GreaterThanOrEquals = 4, LessThanOrEquals = 5
}
