/*
 * Carries field metadata for a class or property and may be applied several times to the same
 * target. All settings live in private fields, and unset ones keep their defaults: order -1,
 * visible true, an empty alias list and a default text from the string table.
 */
using System;

[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Property,
    AllowMultiple = true)]
internal sealed partial class MetadataAttribute : Attribute
{
    private string name;
    private string displayName;
    private Type valueType;
    private int
    order
        = -1;
    private string category;
    private string defaultText
        = StringTable.GetString2(-1202328917);
    private string format;
    private bool visible = true;
    private FieldKind kind;
    private string[] aliases
        = Array.Empty<string>();
    private string[] allowedValues;
    private bool required;
    private int maxLength;
    private Type converterType;
    private IDbRecordQuery query;
    private string group;
    private string unit;
    private string minimum;
    private string maximum;
    private string pattern;
    private string placeholder;
    private string tooltip;
    public MetadataAttribute()
    {
    }
}
