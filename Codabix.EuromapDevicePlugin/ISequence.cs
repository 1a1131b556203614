/// <summary>
/// Source provider that also hands out typed cursors through GetEnumerator.
/// </summary>
internal interface ISequence<T0> : ISourceProvider
{
    ICursor<T0> GetEnumerator();

}
