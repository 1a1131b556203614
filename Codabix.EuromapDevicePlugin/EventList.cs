/*
 * Event holding a read-only list of entries. The constructor is private, so only this class
 * creates instances.
 */
using System.Collections.Generic;

internal sealed class EventList : EventBase
{
    private readonly IReadOnlyList<EventEntry> m_entries;

    private EventList(IReadOnlyList<EventEntry> entries)
    {
        this.m_entries = entries;
    }
}
