using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair2<TFirst, TSecond>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TFirst first;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TSecond second;

    [DebuggerHidden]
    public Pair2(TFirst first, TSecond second)
    {
        this.first = first;
        this.second = second;
    }

    public TFirst GetFirst()
    {
        return first;
    }

    public TSecond GetSecond()
    {
        return second;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        Pair2<TFirst, TSecond> other = obj as Pair2<TFirst, TSecond>;

        // Equal when it is the same reference or both parts match under the default comparers. A
        // different generic instantiation never matches.
        return ReferenceEquals(this, other)
            || other != null
            && EqualityComparer<TFirst>.Default.Equals(first, other.first)
            && EqualityComparer<TSecond>.Default.Equals(second, other.second);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // A fixed seed and multiplier mix both hashes; a null part contributes 0.
        return (2015506001 + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // Null parts stay null, and string.Format writes them as empty text.
        object[] values = new object[]
        {
            first != null ? first.ToString() : null,
            second != null ? second.ToString() : null
        };

        return string.Format(null, ResourceStrings.GetString(-1055686691), values);
    }
}
