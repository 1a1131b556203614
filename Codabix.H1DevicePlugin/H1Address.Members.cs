using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Codabix.H1DevicePlugin.H1;

internal sealed partial class H1Address
{
    // the text ToString writes: "DB1.DW 10", "DB1.DX 10.3" (data word 10, bit 3), "DB1.DL 10" (left byte of data word 10)
    private static readonly Regex textPattern = new Regex(@"^(?:DB(?<db>[0-9]+)\.)?(?<area>[A-Z])(?<operand>[A-Z])?\s*(?<position>[0-9]+)(?:\.(?<bit>[0-9]+))?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    internal H1DataArea Area => this.area;

    internal int DataBlock => this.dataBlock;

    internal H1Operand Operand => this.operand;

    internal byte? Bit => this.bit;

    /// <summary>The offset of the first byte the address names (data words are two bytes, high byte first; a byte operand counts bytes).</summary>
    internal int ByteOffset => this.operand switch
    {
        H1Operand.Byte => this.position,
        H1Operand.LowWordByte => this.position * 2 + 1,
        _ => this.position * 2,
    };

    /// <summary>Parses the text <see cref="ToString"/> writes.</summary>
    private static H1Address Parse(string text)
    {
        var match = textPattern.Match(text.Trim());
        if (!match.Success)
        {
            throw new FormatException($"'{text}' is not an H1 address (e.g. DB1.DW 10).");
        }
        var area = (H1DataArea)char.ToUpperInvariant(match.Groups["area"].Value[0]);
        var operand = match.Groups["operand"].Success ? (H1Operand)char.ToUpperInvariant(match.Groups["operand"].Value[0]) : H1Operand.Bit;
        var dataBlock = match.Groups["db"].Success ? int.Parse(match.Groups["db"].Value, CultureInfo.InvariantCulture) : 0;
        var bit = match.Groups["bit"].Success ? byte.Parse(match.Groups["bit"].Value, CultureInfo.InvariantCulture) : (byte?)null;
        return new H1Address(area, dataBlock, operand, int.Parse(match.Groups["position"].Value, CultureInfo.InvariantCulture), bit);
    }
}
