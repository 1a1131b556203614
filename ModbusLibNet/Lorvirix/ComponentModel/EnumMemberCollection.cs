/*
 * Stores enum members keyed by their enum value.
 */
using System.Collections.ObjectModel;

namespace Lorvirix.ComponentModel;

internal class EnumMemberCollection<T> : KeyedCollection<T, EnumMember<T>> where T : new()
{
    /// <summary>
    /// A value already present makes Add throw ArgumentException, as for any KeyedCollection.
    /// </summary>
    internal EnumMember<T> Add(System.Reflection.FieldInfo field)
    {
        var member = new EnumMember<T>(field);
        Add(member);
        return member;
    }
    protected override T GetKeyForItem(EnumMember<T> item)
    {
        Guard.DenyNull(item, nameof(item));
        return item.Value;
    }
}
