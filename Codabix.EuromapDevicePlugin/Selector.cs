internal enum Selector : I
{
    Job = 0, Report = 1, Event = 2
}
