using System;
using System.Globalization;

internal sealed partial class H1Tag
{
    internal H1Address Address => this.address;

    private Type ElementType => this.type.IsArray ? this.type.GetElementType() : this.type;

    /// <summary>The bytes a job fetches: whole data words for bits, else the elements' bytes.</summary>
    internal int FetchLength => this.layout.Bits == 1 ? (this.address.Bit.GetValueOrDefault() + this.count + 15) / 16 * 2 : this.byteLength;

    private static int GetBitLength(H1DataLayout layout, int count) => layout.Bits * count;

    /// <summary>The address and element count, as a path names them.</summary>
    public string ToPath() => this.count == 1 ? this.address.ToString() : this.address + "," + this.count.ToString(CultureInfo.InvariantCulture);

    /// <summary>The number of elements.</summary>
    public int GetCount() => this.count;

    /// <summary>The value (or array of values) of the fetched bytes.</summary>
    internal object Decode(byte[] bytes)
    {
        if (!this.type.IsArray)
        {
            return this.ToElement(this.GetRaw(bytes, 0));
        }
        var values = Array.CreateInstance(this.ElementType, this.count);
        for (int i = 0; i < this.count; ++i)
        {
            values.SetValue(this.ToElement(this.GetRaw(bytes, i)), i);
        }
        return values;
    }

    /// <summary>Puts the value (or array of values) into the bytes to write (for bits: into the fetched data words).</summary>
    internal void Encode(object data, byte[] bytes)
    {
        for (int i = 0; i < this.count; ++i)
        {
            this.SetRaw(bytes, i, this.ToRaw(this.type.IsArray ? ((Array)data).GetValue(i) : data));
        }
    }

    private ulong GetRaw(byte[] bytes, int index)
    {
        if (this.layout.Bits == 1)
        {
            (int position, int mask) = this.GetBit(index);
            return (bytes[position] & mask) != 0 ? 1UL : 0UL;
        }
        ulong raw = 0;
        for (int i = 0; i < this.layout.Bits / 8; ++i)
        {
            raw = (raw << 8) | bytes[index * this.layout.Bits / 8 + i];
        }
        return raw;
    }

    private void SetRaw(byte[] bytes, int index, ulong raw)
    {
        if (this.layout.Bits == 1)
        {
            (int position, int mask) = this.GetBit(index);
            bytes[position] = (byte)(raw != 0 ? bytes[position] | mask : bytes[position] & ~mask);
            return;
        }
        for (int i = this.layout.Bits / 8 - 1; i >= 0; --i, raw >>= 8)
        {
            bytes[index * this.layout.Bits / 8 + i] = (byte)raw;
        }
    }

    // bit b of a data word: bits 0-7 are in its right (second) byte, bits 8-15 in its left byte
    private (int Position, int Mask) GetBit(int index)
    {
        int bit = this.address.Bit.GetValueOrDefault() + index;
        return (bit / 16 * 2 + (bit % 16 < 8 ? 1 : 0), 1 << (bit % 8));
    }

    private object ToElement(ulong raw)
    {
        var element = this.ElementType;
        if (element == typeof(bool))
        {
            return raw != 0;
        }
        if (this.layout.Format == H1Format.Bcd)
        {
            long value = 0;
            for (int shift = this.layout.Bits - 4; shift >= 0; shift -= 4)
            {
                long digit = (long)(raw >> shift) & 0xF;
                if (digit > 9)
                {
                    throw new FormatException($"0x{raw:X} is not a BCD number.");
                }
                value = value * 10 + digit;
            }
            return Convert.ChangeType(value, element, CultureInfo.InvariantCulture);
        }
        if (this.layout.Bits == 32 && (element == typeof(float) || element == typeof(double)))
        {
            return Convert.ChangeType(BitConverter.Int32BitsToSingle((int)raw), element, CultureInfo.InvariantCulture);
        }
        bool signed = element != typeof(byte) && element != typeof(ushort) && element != typeof(uint) && element != typeof(ulong);
        long number = signed && (raw >> (this.layout.Bits - 1)) != 0 ? (long)raw - (1L << this.layout.Bits) : (long)raw;
        return Convert.ChangeType(number, element, CultureInfo.InvariantCulture);
    }

    private ulong ToRaw(object value)
    {
        if (value is bool flag)
        {
            return flag ? 1UL : 0UL;
        }
        if (this.layout.Format == H1Format.Binary && this.layout.Bits == 32 && value is float or double)
        {
            return (uint)BitConverter.SingleToInt32Bits(Convert.ToSingle(value, CultureInfo.InvariantCulture));
        }
        long number = Convert.ToInt64(value, CultureInfo.InvariantCulture);
        if (this.layout.Format == H1Format.Bcd)
        {
            if (number < 0 || number >= (long)Math.Pow(10, this.layout.Bits / 4))
            {
                throw new OverflowException($"{number} does not fit into {this.layout.Bits / 4} BCD digits.");
            }
            ulong bcd = 0;
            for (int shift = 0; number > 0; shift += 4, number /= 10)
            {
                bcd |= (ulong)(number % 10) << shift;
            }
            return bcd;
        }
        if (number < -(1L << (this.layout.Bits - 1)) || number >= 1L << this.layout.Bits)
        {
            throw new OverflowException($"{number} does not fit into {this.layout.Bits} bits.");
        }
        return (ulong)number & ((1UL << this.layout.Bits) - 1);
    }
}
