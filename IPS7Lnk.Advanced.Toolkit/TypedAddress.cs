using IPS7Lnk.Advanced;

internal abstract partial class TypedAddress
{
    private readonly string detail;
    private readonly string name;
    private PlcTypeCode typeCode;

    protected TypedAddress(string name, PlcTypeCode typeCode)
    {
        this.name = name;
        // The type code is set through SetTypeCode rather than directly on the field.
        SetTypeCode(typeCode);
    }

    protected TypedAddress(string name, PlcTypeCode typeCode, string detail) : this(name, typeCode)
    {
        this.detail = detail;
    }

    public override string ToString()
    {
        string typeName = GetTypeCode().ToString().ToUpperInvariant();

        // Type code 100 replaces the upper-cased enum name with a resource string.
        if (GetTypeCode() == (PlcTypeCode)100)
        {
            typeName = ResourceStrings.GetString(-1055692463);
        }
        // An empty detail is treated like null and selects the two-part format.
        if (string.IsNullOrEmpty(GetDetail()))
        {
            return string.Format(ResourceStrings.GetString(-1055692357), GetName(), typeName);
        }
        return string.Format(ResourceStrings.GetString(-1055692405), GetName(), typeName, GetDetail());
    }
}
