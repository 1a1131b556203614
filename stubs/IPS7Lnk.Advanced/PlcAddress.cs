// Stand-in for the IPS7Lnk.Advanced SDK (the maker's S7 SDK, served by no registry): the address of a value in a PLC's
// data area, in the Siemens notation ("DB1.DBW 2", "DB1.DBX 0.3", "M 0.1", "MW 4", "E 0.0"/"I 0.0", "AB 1"/"QB 1").
using System.Globalization;
using System.Text.RegularExpressions;

namespace IPS7Lnk.Advanced
{
    /// <summary>The kinds of data areas and blocks of a PLC.</summary>
    public enum PlcOperandType
    {
        None = 0,
        Input = 1,
        Output = 2,
        Flag = 3,
        DataBlock = 4,
        UserDefinedType = 5,
        Timer = 6,
        Counter = 7,
    }

    /// <summary>A data area of a PLC (inputs, outputs, flags) or a numbered block (a data block, a user defined type).</summary>
    public sealed class PlcOperand : IEquatable<PlcOperand>, IComparable<PlcOperand>
    {
        private static readonly Regex Syntax = new Regex(@"^\s*(?<kind>DB|UDT|[EIAQMTCZ])\s*(?<number>\d+)?\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static readonly PlcOperand None = new PlcOperand(PlcOperandType.None, 0);
        public static readonly PlcOperand Input = new PlcOperand(PlcOperandType.Input, 0);
        public static readonly PlcOperand Output = new PlcOperand(PlcOperandType.Output, 0);
        public static readonly PlcOperand Flag = new PlcOperand(PlcOperandType.Flag, 0);

        public PlcOperand(PlcOperandType type, int number)
        {
            this.Type = type;
            this.Number = number;
        }

        public PlcOperandType Type { get; }

        public int Number { get; }

        public static PlcOperand DataBlock(int number) => new PlcOperand(PlcOperandType.DataBlock, number);

        public static PlcOperand UserDefinedType(int number) => new PlcOperand(PlcOperandType.UserDefinedType, number);

        public static bool TryParse(string? value, out PlcOperand? operand)
        {
            operand = null;
            Match match = value == null ? Match.Empty : Syntax.Match(value);
            if (!match.Success)
            {
                return false;
            }
            int number = match.Groups["number"].Success ? int.Parse(match.Groups["number"].Value, CultureInfo.InvariantCulture) : 0;
            PlcOperandType type = match.Groups["kind"].Value.ToUpperInvariant() switch
            {
                "DB" => PlcOperandType.DataBlock,
                "UDT" => PlcOperandType.UserDefinedType,
                "E" or "I" => PlcOperandType.Input,
                "A" or "Q" => PlcOperandType.Output,
                "T" => PlcOperandType.Timer,
                "C" or "Z" => PlcOperandType.Counter,
                _ => PlcOperandType.Flag,
            };
            if ((type == PlcOperandType.DataBlock || type == PlcOperandType.UserDefinedType) != match.Groups["number"].Success)
            {
                return false;
            }
            operand = new PlcOperand(type, number);
            return true;
        }

        public override string ToString() => this.Type switch
        {
            PlcOperandType.None => string.Empty,
            PlcOperandType.DataBlock => $"DB{this.Number}",
            PlcOperandType.UserDefinedType => $"UDT{this.Number}",
            PlcOperandType.Input => "E",
            PlcOperandType.Output => "A",
            PlcOperandType.Timer => $"T{this.Number}",
            PlcOperandType.Counter => $"Z{this.Number}",
            _ => "M",
        };

        public bool Equals(PlcOperand? other) => other is not null && other.Type == this.Type && other.Number == this.Number;

        public override bool Equals(object? obj) => this.Equals(obj as PlcOperand);

        public override int GetHashCode() => HashCode.Combine(this.Type, this.Number);

        public int CompareTo(PlcOperand? other)
        {
            if (other is null)
            {
                return 1;
            }
            int result = this.Type.CompareTo(other.Type);
            return result != 0 ? result : this.Number.CompareTo(other.Number);
        }

        public static bool operator ==(PlcOperand? left, PlcOperand? right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(PlcOperand? left, PlcOperand? right) => !(left == right);
    }

    /// <summary>The size of the value an address points at.</summary>
    public enum PlcRawType
    {
        Bit = 0,
        Byte = 1,
        Word = 2,
        DWord = 4,
    }

    public class PlcAddress : IEquatable<PlcAddress>, IComparable<PlcAddress>
    {
        private static readonly Regex Syntax = new Regex(
            @"^\s*(?:DB\s*(?<db>\d+)\s*\.\s*DB(?<size>[XBWD])|(?<area>[EIAQM])(?<size>[BWD])?)\s*(?<byte>\d+)(?:\s*\.\s*(?<bit>\d+))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static readonly PlcAddress None = new PlcAddress(PlcOperand.None, 0, PlcRawType.Byte, 0, 0);

        public PlcAddress(PlcOperand operand, int dataBlock, PlcRawType rawType, int byteNumber, int bitNumber)
        {
            this.Operand = operand;
            this.DataBlock = dataBlock;
            this.RawType = rawType;
            this.ByteNumber = byteNumber;
            this.BitNumber = bitNumber;
        }

        public PlcOperand Operand { get; }

        public int DataBlock { get; }

        public PlcRawType RawType { get; }

        public int ByteNumber { get; }

        public int BitNumber { get; }

        public static PlcAddress Parse(string value)
        {
            if (!TryParse(value, out PlcAddress? address))
            {
                throw new FormatException($"The PLC address \"{value}\" is invalid.");
            }
            return address!;
        }

        public static bool TryParse(string? value, out PlcAddress? address)
        {
            address = null;
            Match match = value == null ? Match.Empty : Syntax.Match(value);
            if (!match.Success)
            {
                return false;
            }

            char size = match.Groups["size"].Success ? char.ToUpperInvariant(match.Groups["size"].Value[0]) : 'X';
            bool hasBit = match.Groups["bit"].Success;
            int bit = hasBit ? int.Parse(match.Groups["bit"].Value, CultureInfo.InvariantCulture) : 0;
            if ((size == 'X') != hasBit || bit > 7)
            {
                return false;
            }

            int dataBlock = match.Groups["db"].Success ? int.Parse(match.Groups["db"].Value, CultureInfo.InvariantCulture) : 0;
            PlcOperand operand = PlcOperand.DataBlock(dataBlock);
            if (match.Groups["area"].Success)
            {
                operand = char.ToUpperInvariant(match.Groups["area"].Value[0]) switch
                {
                    'E' or 'I' => PlcOperand.Input,
                    'A' or 'Q' => PlcOperand.Output,
                    _ => PlcOperand.Flag,
                };
            }

            PlcRawType rawType = size switch { 'B' => PlcRawType.Byte, 'W' => PlcRawType.Word, 'D' => PlcRawType.DWord, _ => PlcRawType.Bit };
            address = new PlcAddress(operand, dataBlock, rawType, int.Parse(match.Groups["byte"].Value, CultureInfo.InvariantCulture), bit);
            return true;
        }

        public static implicit operator PlcAddress(string value) => Parse(value);

        public override string ToString()
        {
            string size = this.RawType switch { PlcRawType.Byte => "B", PlcRawType.Word => "W", PlcRawType.DWord => "D", _ => "" };
            string bit = this.RawType == PlcRawType.Bit ? "." + this.BitNumber.ToString(CultureInfo.InvariantCulture) : "";
            return this.Operand.Type switch
            {
                PlcOperandType.None => string.Empty,
                PlcOperandType.DataBlock => $"DB{this.DataBlock}.DB{(size.Length == 0 ? "X" : size)} {this.ByteNumber}{bit}",
                PlcOperandType.Input => $"E{size} {this.ByteNumber}{bit}",
                PlcOperandType.Output => $"A{size} {this.ByteNumber}{bit}",
                _ => $"M{size} {this.ByteNumber}{bit}",
            };
        }

        public bool Equals(PlcAddress? other) => other is not null && this.ToString() == other.ToString();

        public override bool Equals(object? obj) => this.Equals(obj as PlcAddress);

        public override int GetHashCode() => this.ToString().GetHashCode();

        public int CompareTo(PlcAddress? other)
        {
            if (other is null)
            {
                return 1;
            }
            int result = this.Operand.CompareTo(other.Operand);
            if (result == 0) result = this.DataBlock.CompareTo(other.DataBlock);
            if (result == 0) result = this.ByteNumber.CompareTo(other.ByteNumber);
            if (result == 0) result = this.BitNumber.CompareTo(other.BitNumber);
            return result;
        }
    }
}
