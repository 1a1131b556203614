/*
 * Fills a BindingList with one EnumMember per distinct value of enum T, in the order
 * Enum<T>.Members holds them.
 */
using System;
using System.ComponentModel;

namespace Lorvirix.ComponentModel;

internal class EnumBindingList<T> : BindingList<EnumMember<T>> where T : new()
{
    public EnumBindingList()
    {
        if (!typeof(T).IsEnum)
            throw new ArgumentException(nameof(T) + "(" + typeof(T).Name + ") is not an enum");

        foreach (var member in new Enum<T>().Members)
        {
            // A subclass overriding CreateItem can return null to leave a member out.
            EnumMember<T>? item = CreateItem(member);
            if (item == null) continue;

            Add(item);
        }
    }

    protected virtual EnumMember<T> CreateItem(EnumMember<T> member) => new(member.Field);
}
