/*
 * Wraps one enum field, reading its value once and taking its display name from an optional
 * EnumMemberNameAttribute, falling back to the field's own name.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Lorvirix.ComponentModel;

[DebuggerDisplay("{" + nameof(Name) + "}")]
internal class EnumMember<T> where T : new()
{
    private FieldInfo _info;
    private string _name;
    private T _value;

    protected internal EnumMember(FieldInfo field)
    {
        Guard.DenyNull(field, nameof(field));

        if (!typeof(T).IsEnum)
            throw new ArgumentException("T is not enum");

        _info = field;
        // Enum member fields are static, so the new T passed as the instance is ignored when
        // reading the value.
        _value = (T)field.GetValue(new T()!)!;

        var alias = field.GetCustomAttribute<EnumMemberNameAttribute>();
        if (alias != null)
            _name = alias.Name.TrimToNull();
        _name ??= field.Name;
    }

    public FieldInfo Field => _info;
    public virtual string FullName => typeof(T).Name + "." + Name;
    public virtual string Name => _name;
    public T Value => _value;

    /// <summary>
    /// Returns a new wrapper for the first field, in reflection order, whose value equals the
    /// argument, or null when none matches.
    /// </summary>
    public static EnumMember<T>? Of(T value)
    {
        if (!typeof(T).IsEnum)
            throw new ArgumentException(nameof(T) + "(" + typeof(T).Name + ") is not an enum");

        foreach (var info in typeof(T).GetFields())
        {
            if (!info.FieldType.IsEnum)
                continue;

            if (Equals((T)info.GetValue(new T()!)!, value))
                return new EnumMember<T>(info);
        }

        return null;
    }
}
