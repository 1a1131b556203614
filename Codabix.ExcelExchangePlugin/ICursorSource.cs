/// <summary>
/// Anything that hands out an ICursor through GetCursor.
/// </summary>
interface ICursorSource
{
    ICursor GetCursor();
}
