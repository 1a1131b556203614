/*
 * Builds a bindable list with one description per member of enum type T, each rebuilt from its
 * field info.
 */
using System;
using System.ComponentModel;

using IPS7LnkR = IPS7Lnk;

internal sealed class EnumBindingList<T>
    : BindingList<EnumInfo<T>>
        where T : new()
{
    public EnumBindingList()
        : base()
    {
        // The where T : new() constraint cannot limit T to enums, so the check is made at run time
        // and throws ArgumentException naming the type.
        if (!typeof(T).IsEnum)
        {
            throw new ArgumentException(ResourceStrings.caa(-1055695825) + typeof(T).Name + ResourceStrings.caa(-1055695812));
        }

        foreach (var item in (new EnumCollection<T>().alr()))
        {
            // Each item is rebuilt through CloneItem, and a null result is skipped rather than
            // added.
            var nItem = this.CloneItem(item);
            if (nItem != null) this.Add(nItem);
        }
    }

    protected EnumInfo<T> CloneItem(EnumInfo<T> value)
    {
        return new EnumInfo<T>(value.GetFieldInfo());
    }
}
