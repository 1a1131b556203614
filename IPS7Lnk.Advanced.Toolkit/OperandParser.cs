using System.Collections.Generic;
using System.Text.RegularExpressions;
using IPS7Lnk.Advanced;

internal sealed partial class OperandParser
{
    private List<TypedAddress> addresses;
    private ReadOnlyItemList addressesReadOnly;
    private PlcOperand operand;
    private List<ItemRecord> items;

    public OperandParser()
    {
        addresses = new List<TypedAddress>();
        addressesReadOnly = new ReadOnlyItemList(addresses);
    }

    public OperandParser(PlcOperand operand) : this()
    {
        Guard.NotNull(operand, ResourceStrings.GetString(-1055692563), false);

        this.operand = operand;
    }

    private static Regex pathReplacementRegex = new Regex(ResourceStrings.GetString(-1055692545), RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Multiline);
}
