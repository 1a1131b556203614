using Codabix.H1DevicePlugin.H1;

/// <summary>How the values at an H1 address are coded: binary (two's complement; a double word read as a floating-point
/// node is an IEEE 754 single) or BCD (four bits a decimal digit, as S5 counters and timers hold them).</summary>
internal enum H1Format
{
    Binary,
    Bcd,
}

/// <summary>The layout of the elements at an H1 address: the bits of one element (its operand) and their coding.</summary>
internal sealed class H1DataLayout
{
    public H1DataLayout(H1Operand operand, H1Format format)
    {
        this.Bits = operand switch
        {
            H1Operand.Bit => 1,
            H1Operand.Word => 16,
            H1Operand.DWord => 32,
            _ => 8,
        };
        this.Format = format;
    }

    public int Bits { get; }

    public H1Format Format { get; }
}
