using System.Collections.ObjectModel;

namespace Lorvirix.Configuration;

/// <summary>
/// Represents an indexed collection of property values,
/// which are keyed by their associated <see cref="ArgumentsProperty"/> instances.
/// </summary>
public class ArgumentsPropertyValueCollection
    : KeyedCollection<ArgumentsProperty, ArgumentsPropertyValue>
{
    /// <inheritdoc/>
    protected override ArgumentsProperty GetKeyForItem(ArgumentsPropertyValue item)
    {
        // Values are keyed by their property, so the collection holds at most one value per
        // property; adding another throws.
        Guard.DenyNull(item, nameof(item));
        return item.Property;
    }
}
