using System.Collections.ObjectModel;

/// <summary>
/// Represents a collection of connection slots.
/// </summary>
internal sealed class ItemCollection4 : Collection<ConnectionSlot>
{
    /// <summary>
    /// Starts empty; items are added through the Collection members.
    /// </summary>
    public ItemCollection4()
    {
    }
}
