/// <summary>
/// Distinguishes DateTime values from TimeSpan values.
/// </summary>
internal enum TimeValueKind
{
    DateTime,
    TimeSpan
}
