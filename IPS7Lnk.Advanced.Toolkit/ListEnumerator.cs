using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

internal sealed class ListEnumerator<T> : IEnumerator<T> where T : new()
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private T current;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private EnumCollection<T> source;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int index;

    public ListEnumerator(EnumCollection<T> source)
    {
        Guard.NotNull(source, ResourceStrings.GetString(-1055695848), false);

        this.source = source;
        // -1 places the enumerator before the first item, so Current stays default until MoveNext
        // succeeds.
        index = -1;
    }

    public T Current
    {
        get
        {
            return current;
        }
    }

    object IEnumerator.Current
    {
        get
        {
            return current;
        }
    }

    public EnumCollection<T> GetSource()
    {
        return source;
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    public bool MoveNext()
    {
        // Count is read on every call, so items added during enumeration are seen. Index keeps
        // growing on calls past the end.
        if (++index >= source.GetItems().Count)
        {
            return false;
        }
        // GetItems must return a Collection of EnumInfo, or this cast throws.
        current = ((Collection<EnumInfo<T>>)source.GetItems())[index].Value;
        return true;
    }

    public void Reset()
    {
        index = -1;
    }

    protected void DisposeCore(bool disposing)
    {
    }
}
