/*
 * Adds a fixed length to a named operand that already carries a PLC type code and an optional
 * comment. ToString writes the name, the length and the type code in upper case, and picks a
 * longer format only when a comment is present.
 */
using System;
using IPS7Lnk.Advanced;

/// <summary>
/// Represents a named operand with a PLC type and a length.
/// </summary>
internal sealed partial class PlcTypedValue : NamedOperand
{
    #region 私有字段

    /// <summary>
    /// Readonly and set by both constructors, so the length cannot change after construction.
    /// </summary>
    private readonly int length;

    #endregion

    #region 构造函数

    public PlcTypedValue(string name, PlcTypeCode typeCode, int length)
        : base(name, typeCode)
    {
        this.length = length;
    }

    public PlcTypedValue(string name, PlcTypeCode typeCode, int length, string comment)
        : base(name, typeCode, comment)
    {
        this.length = length;
    }

    #endregion

    #region 公开方法

    public override string ToString()
    {
        // ToUpperInvariant gives the same casing for the type name under any culture.
        string typeName = GetPlcTypeCode().ToString().ToUpperInvariant();

        // A null or empty comment selects the three-argument format, so no empty comment segment
        // is produced.
        if (string.IsNullOrEmpty(GetComment()))
        {
            return string.Format(ResourceStrings.GetString(-1055691812), GetName(), GetLength(), typeName);
        }

        return string.Format(ResourceStrings.GetString(-1055692232), GetName(), GetLength(), typeName, GetComment());
    }

    #endregion
}
