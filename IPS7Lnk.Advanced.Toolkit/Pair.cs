/*
 * Immutable pair of values with value equality. Equals accepts only another Pair with the same
 * type arguments and compares both parts with the default comparers; GetHashCode combines the same
 * two parts, so equal pairs hash equally. ToString formats both parts and passes null in place of
 * a null part.
 */
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair<TFirst, TSecond>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly TFirst first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly TSecond second;

	[DebuggerHidden]
	public Pair(TFirst first, TSecond second)
	{
		this.first = first;
		this.second = second;
	}

	public TFirst First()
	{
		return first;
	}

	public TSecond Second()
	{
		return second;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		Pair<TFirst, TSecond> other = obj as Pair<TFirst, TSecond>;
		return this == other || other != null && EqualityComparer<TFirst>.Default.Equals(first, other.first) && EqualityComparer<TSecond>.Default.Equals(second, other.second);
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// Null parts hash as 0 through EqualityComparer.Default, so a pair of two nulls still
		// hashes consistently.
		return (-990995738 + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		string firstText = first != null ? first.ToString() : null;
		string secondText = second != null ? second.ToString() : null;
		return string.Format(ResourceStrings.Get(-1055686870), firstText, secondText);
	}
}
