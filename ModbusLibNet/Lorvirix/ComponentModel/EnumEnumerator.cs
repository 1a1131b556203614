/*
 * Walks the members of an Enum<T> by position, yielding each member's enum value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lorvirix.ComponentModel;

internal class EnumEnumerator<T> : IEnumerator<T> where T : new()
{
    private T _current = default!;
    private Enum<T> _enum;
    private int _index;

    public EnumEnumerator(Enum<T> value)
    {
        Guard.DenyNull(value, nameof(value));

        _enum = value;
        // Minus one means before the first item, so the first MoveNext moves to index 0.
        _index = -1;
    }

    public T Current => _current!;
    object? IEnumerator.Current => _current;
    public Enum<T> Enum => _enum;
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    public bool MoveNext()
    {
        int value;
        unchecked
        {
            value = ++_index;
        }
        _index = value;

        // With three members, calls return true at indexes 0, 1 and 2, then false at 3; Current
        // keeps the last value.
        if (value >= _enum.Members.Count)
            return false;

        _current = _enum.Members[_index].Value;
        return true;
    }
    public void Reset() => _index = -1;

    protected virtual void Dispose(bool disposing) { }
}
