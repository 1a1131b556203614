/// <summary>
/// A libplctag tag callback: the tag handle, the event and the status.
/// </summary>
internal readonly record struct TagEvent(int Tag, int Event, int Status);
