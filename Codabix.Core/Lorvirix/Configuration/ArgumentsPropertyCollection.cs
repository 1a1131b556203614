using System.Collections.ObjectModel;

namespace Lorvirix.Configuration;

/// <summary>
/// Represents an indexed collection of <see cref="ArgumentsProperty"/>,
/// which are keyed by name.
/// </summary>
public class ArgumentsPropertyCollection
    : KeyedCollection<string, ArgumentsProperty>
{
    /// <inheritdoc/>
    protected override string GetKeyForItem(ArgumentsProperty item)
    {
        // Items are keyed by Name, so adding a second property with the same name throws.
        Guard.DenyNull(item, nameof(item));
        return item.Name;
    }
}
