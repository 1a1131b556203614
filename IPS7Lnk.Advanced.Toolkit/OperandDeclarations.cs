using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using IPS7Lnk.Advanced;

// The declarations of a data block or user defined type (OperandParser): its variables (a NamedOperand each, an array a
// PlcTypedValue, a string an IndexedTypeRef, a structure or UDT an OperandReference) and the symbols naming it.
internal abstract partial class TypedAddress
{
    public string GetName() => name;

    public PlcTypeCode GetTypeCode() => typeCode;

    public string GetDetail() => detail;

    protected void SetTypeCode(PlcTypeCode value)
    {
        typeCode = value;
    }
}

internal sealed partial class PlcTypedValue
{
    public int GetLength() => length;

    public PlcTypeCode GetPlcTypeCode() => GetTypeCode();

    public string GetComment() => GetDetail();
}

// a string variable and its length in characters
internal sealed class IndexedTypeRef : NamedOperand
{
    private readonly int charCount;

    public IndexedTypeRef(string name, int charCount)
        : base(name, PlcTypeCode.String)
    {
        this.charCount = charCount;
    }

    public int GetCharCount() => charCount;
}

internal sealed partial class OperandReference
{
    public PlcOperand GetOperand() => operand;

    public OperandParser GetContainer() => parser;

    public string GetParameter() => GetDetail();
}

internal sealed partial class OperandParser
{
    public PlcOperand GetOperand() => operand;

    public ReadOnlyItemList GetVariables() => addressesReadOnly;

    // the symbols naming the block (each a type of the block's layout), null when none does
    public IReadOnlyList<ItemRecord> GetIdentifiers() => items;

    public void AddSymbols(IEnumerable<ItemRecord> symbols)
    {
        if (symbols != null)
        {
            (items ??= new List<ItemRecord>()).AddRange(symbols);
        }
    }

    // the declarations of a block read from its declaration text; null when it declares nothing
    public static OperandParser Create(PlcOperand operand, string text)
    {
        var parser = new OperandParser(operand);
        string[] lines = (text ?? string.Empty).Split('\n');
        int index = 0;
        parser.Parse(lines, ref index);
        return parser.addresses.Count == 0 ? null : parser;
    }

    private void Parse(string[] lines, ref int index)
    {
        while (index < lines.Length)
        {
            string line = lines[index++].Trim();
            if (line.StartsWith(ResourceStrings.GetString(-1055692522), System.StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            Match match = pathReplacementRegex.Match(line);
            if (!match.Success)
            {
                continue;
            }
            string name = match.Groups["name"].Value;
            string type = match.Groups["type"].Value.Trim();
            string comment = match.Groups["comment"].Success ? match.Groups["comment"].Value.Trim() : null;
            Match array = arrayRegex.Match(type);
            Match text = stringRegex.Match(type);
            Match udt = udtRegex.Match(type);
            if (type.Equals(ResourceStrings.GetString(-1055692521), System.StringComparison.OrdinalIgnoreCase))
            {
                var reference = new OperandReference(name);
                reference.GetContainer().Parse(lines, ref index);
                addresses.Add(reference);
            }
            else if (udt.Success)
            {
                addresses.Add(new OperandReference(name, PlcOperand.UserDefinedType(int.Parse(udt.Groups["number"].Value, CultureInfo.InvariantCulture))));
            }
            else if (array.Success && PlcTypeNames.TryGetTypeCode(array.Groups["type"].Value, out PlcTypeCode? elementType))
            {
                int length = int.Parse(array.Groups["upper"].Value, CultureInfo.InvariantCulture) - int.Parse(array.Groups["lower"].Value, CultureInfo.InvariantCulture) + 1;
                addresses.Add(comment == null ? new PlcTypedValue(name, elementType.Value, length) : new PlcTypedValue(name, elementType.Value, length, comment));
            }
            else if (text.Success)
            {
                addresses.Add(new IndexedTypeRef(name, text.Groups["length"].Success ? int.Parse(text.Groups["length"].Value, CultureInfo.InvariantCulture) : 254));
            }
            else if (PlcTypeNames.TryGetTypeCode(type, out PlcTypeCode? typeCode))
            {
                addresses.Add(comment == null ? new NamedOperand(name, typeCode.Value) : new NamedOperand(name, typeCode.Value, comment));
            }
        }
    }

    private static readonly Regex arrayRegex = new Regex(@"^ARRAY\s*\[\s*(?<lower>-?\d+)\s*\.\.\s*(?<upper>-?\d+)\s*\]\s*OF\s+(?<type>\w+)$", RegexOptions.IgnoreCase);

    private static readonly Regex stringRegex = new Regex(@"^STRING\s*(\[\s*(?<length>\d+)\s*\])?$", RegexOptions.IgnoreCase);

    private static readonly Regex udtRegex = new Regex(@"^UDT\s*(?<number>\d+)$", RegexOptions.IgnoreCase);
}
