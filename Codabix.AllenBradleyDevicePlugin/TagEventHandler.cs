/// <summary>
/// Callback receiving one TagEvent, stored per device in PlcTagManager's callback map.
/// </summary>
internal delegate void TagEventHandler(TagEvent tagEvent);
