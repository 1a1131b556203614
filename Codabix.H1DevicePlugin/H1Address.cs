/*
 * Represents an H1 device address as an immutable, validated value: data area, data block index,
 * operand type, position and optional bit offset. It renders itself back to text, and strings
 * convert to it implicitly through Parse. A fixed-length array holder sits alongside it; indexing
 * and enumeration both read through GetData, and its length comes from its tag's element count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Codabix;
using Codabix.H1DevicePlugin.H1;
using Lorvirix;

internal sealed partial class H1Address
{
    private readonly H1DataArea area;
    private readonly int dataBlock;
    private readonly H1Operand operand;
    private readonly int position;
    private readonly byte? bit;

    /// <summary>
    /// These hold the declared enum members, so the constructor can reject cast values that are not
    /// declared.
    /// </summary>
    private static readonly H1DataArea[] areas = Enum.GetValues<H1DataArea>();
    private static readonly H1Operand[] operands = Enum.GetValues<H1Operand>();

    public H1Address(H1DataArea area, int dataBlock, H1Operand operand, int position, byte? bit = default)
    {
        if(!areas.Contains(area))
        {
            throw new ArgumentException("非法数据存储区" + area.ToString());
        }
        if(!operands.Contains(operand))
        {
            throw new ArgumentException("非法操作数类型" + operand.ToString());
        }
        if(position < 0)
        {
            throw new ArgumentOutOfRangeException("bit position");
        }
        if(dataBlock < 0)
        {
            throw new ArgumentOutOfRangeException("data block index");
        }
        if(bit < 0 || bit >= 16)
        {
            throw new ArgumentOutOfRangeException("bit offset");
        }
        // Only the DataBlock area carries a block index; every other area must pass zero.
        if(dataBlock != 0 && area != H1DataArea.DataBlock)
        {
            throw new ArgumentException("非DataBlock无须索引");
        }
        this.area = area;
        this.dataBlock = dataBlock;
        this.operand = operand;
        this.position = position;
        this.bit = bit;

        // The address is then normalized. A bit offset forces the Bit operand, and a Bit operand
        // without an offset gets offset 0. For example, (area, 0, some operand, 4, bit 3) ends up
        // as a Bit operand at position 4, bit 3.
        if(this.bit != null)
        {
            this.operand = H1Operand.Bit;
        }
        if (this.operand == H1Operand.Bit && this.bit == null)
        {
            this.bit = 0;
        }
    }

    [DebuggerStepThrough]
    public static implicit operator H1Address(string text) => Parse(text);

    public override string ToString()
    {
        var sb = new StringBuilder();
        // Area and operand enum values are character codes, so casting them to char gives their
        // one-character text.
        var s = ((char)this.area).ToString();
        if (this.area == H1DataArea.DataBlock)
        {
            sb.Append("DB").Append(this.dataBlock.ToInvariantString()).Append('.');
        }
        sb.Append(s);
        // The operand character is left out only for a non-DataBlock Bit address. For example,
        // block 5, position 10 and no bit gives "DB5." + area char + operand char + " 10".
        if (this.area == H1DataArea.DataBlock || this.operand != H1Operand.Bit)
        {
            sb.Append(((char)this.operand).ToString());
        }
        sb.Append(' ').Append(this.position.ToInvariantString());
        if (this.bit != null)
        {
            sb.Append('.').Append(((byte)this.bit).ToInvariantString());
        }
        return sb.ToString();
    }
}

internal class ArrayWrapper<T> : ValueHolder<T[]>, IIndexedList<T>, IValueHolder<T[]>, IChannelSource, IDescriptorProvider, IDataCollection, IReadOnlyList<T>
{
    public T this[int position]
    {
        get
        {
            return this.GetData()[position];
        }
    }
    object IDataCollection.this[int position]
    {
        get
        {
            return this.GetData()[position];
        }
    }

    public int GetLength()
    {
        return GetTag().GetCount();
    }
    public int Count => this.GetLength();
    public override T[] GetData()
    {
        return base.GetData();
    }
    public override void SetData(T[] value)
    {
        // SetData accepts only arrays whose length equals the tag's element count; any other
        // length throws ArgumentException.
        Guard.DenyNull(value, nameof(value), recursive: false);
        if(value.Length != this.GetLength())
        {
            throw new ArgumentException();
        }
        base.SetData(value);
    }

    public IEnumerator<T> GetEnumerator()
    {
        return this.GetData().StaticCast<IEnumerable<T>>().GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    public override string ToString() => $"{typeof(T).Name}[{this.GetTag().GetCount()}]";
}
