/*
 * Marks an enum field with a display name that EnumMember uses instead of the field's own name.
 */
using System;

namespace Lorvirix.ComponentModel;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
internal sealed class EnumMemberNameAttribute : Attribute
{
    private readonly string _name;
    public EnumMemberNameAttribute(string name) => _name = name;
    public string Name => _name;
}
