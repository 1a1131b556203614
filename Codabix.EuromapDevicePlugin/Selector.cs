/// <summary>
/// Int enum with explicit values: Job 0, Report 1, Event 2.
/// </summary>
internal enum Selector : int
{
    Job = 0, Report = 1, Event = 2
}
