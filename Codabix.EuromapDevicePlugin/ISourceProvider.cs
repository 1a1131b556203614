/// <summary>
/// Contract for any object that hands out an untyped ICursor through GetSource.
/// </summary>
internal interface ISourceProvider
{
    ICursor GetSource();

}
