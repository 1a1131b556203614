/*
 * Builds the list of distinct named values of enum type T by reflection when constructed, and
 * enumerates those values through EnumEnumerator over the Members collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Lorvirix.ComponentModel;

[DebuggerDisplay("{" + nameof(Name) + "}")]
internal class Enum<T> : IEnumerable<T> where T : new()
{
    private readonly EnumMemberCollection<T> _members;
    private readonly string _name;

    public Enum()
    {
        if (!typeof(T).IsEnum)
            throw new ArgumentException(nameof(T) + "(" + typeof(T).Name + ") is not an enum");

        var members = new EnumMemberCollection<T>();
        // A field whose value matches an earlier field is skipped, because the member collection
        // is keyed by value and rejects a second item with the same key.
        var seenValues = new HashSet<object>();
        foreach (var field in typeof(T).GetFields())
        {
            if (!field.FieldType.IsEnum)
                continue;

            if (!seenValues.Add(field.GetValue(null)))
                continue;

            members.Add(field);
        }

        _members = members;
        _name = typeof(T).Name;
    }

    public EnumMemberCollection<T> Members => _members;
    public string Name => _name;
    public IEnumerator<T> GetEnumerator() => new EnumEnumerator<T>(this);
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
