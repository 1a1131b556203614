interface ICursorSource
{
    ICursor GetCursor();
}
