using System;
using System.Collections.ObjectModel;

/// <summary>
/// Represents a collection of logger configurations keyed by their identifier.
/// </summary>
internal sealed class ProjectItemCollection : KeyedCollection<Guid, S7FileLoggerConfig>
{
    public ProjectItemCollection()
    {
    }

    /// <summary>
    /// The key is the logger id; a null item throws here, and KeyedCollection rejects a second item
    /// with the same id.
    /// </summary>
    protected override Guid GetKeyForItem(S7FileLoggerConfig item)
    {
        Guard.ArgumentNotNull(item, ResourceStrings.GetString(-1055690591), false);
        return item.GetId();
    }
}
