using IPS7Lnk.Advanced;

internal sealed class OperandDefault
{
    public static readonly string DefaultText = ResourceStrings.GetString(-1055691616);

    private PlcAddress address;
    private PlcRawType dataType;
    private S7DataType type;

    public OperandDefault()
    {
        // The address is converted from a resource string; the type starts as Bool.
        address = (PlcAddress)ResourceStrings.GetString(-1055690370);
        dataType = default(PlcRawType);
        type = S7DataType.Bool;
    }
}
