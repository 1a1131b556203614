/*
 * Array block value whose length is fixed by its layout's element count. The indexers, Count and
 * enumeration all read through GetValue. SetValue rejects null and any array whose length differs
 * from that count, so only arrays of the layout's size are stored. For example, a layout of 4
 * elements accepts only a T[4].
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorvirix;

internal partial class ValueArray<T> : ValueHolder<T[]>, IArrayValue<T>, ITypedBlockValue<T[]>, IBlockValue, IDescriptorProvider, IBlockList, IEnumerable, IReadOnlyList<T>, IEnumerable<T>, IReadOnlyCollection<T>
{
    public T this[int index]
    {
        get
        {
            return GetValue()[index];
        }
    }

    object IBlockList.this[int index]
    {
        get
        {
            return GetValue()[index];
        }
    }

    public int GetCount()
    {
        return GetLayout().GetElementCount();
    }

    public int Count
    {
        get
        {
            return GetCount();
        }
    }

    public override T[] GetValue()
    {
        return base.GetValue();
    }

    public override void SetValue(T[] value)
    {
        Guard.DenyNull(value, nameof(value), false);

        if (value.Length != GetCount())
        {
            throw new ArgumentException();
        }

        base.SetValue(value);
    }

    public IEnumerator<T> GetEnumerator()
    {
        return ObjectExtensions.StaticCast<IEnumerable<T>>(GetValue()).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public override string ToString()
    {
        // Shows only the element type and count, such as Int16[4], and not the values.
        return $"{typeof(T).Name}[{GetLayout().GetElementCount()}]";
    }
}
