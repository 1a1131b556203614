/*
 * Holder for three items in read-only fields, with value equality. Equals compares each item with
 * its type's default comparer, GetHashCode combines the three item hashes, and ToString prints
 * them in parentheses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Triplet<TFirst, TSecond, TThird>
{
	[DebuggerHidden]
	public Triplet(TFirst first, TSecond second, TThird third)
	{
		this.first = first;
		this.second = second;
		this.third = third;
	}

	public TFirst GetFirst()
	{
		return this.first;
	}

	public TSecond GetSecond()
	{
		return this.second;
	}

	public TThird GetThird()
	{
		return this.third;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		Triplet<TFirst, TSecond, TThird> other = obj as Triplet<TFirst, TSecond, TThird>;
		// The same reference short-circuits to true; a null or differently typed obj fails the
		// cast and gives false. Null items compare equal to null items.
		return object.ReferenceEquals(this, other) || (other != null && EqualityComparer<TFirst>.Default.Equals(this.first, other.first) && EqualityComparer<TSecond>.Default.Equals(this.second, other.second) && EqualityComparer<TThird>.Default.Equals(this.third, other.third));
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// Starts from a seed, then repeatedly multiplies by a constant and adds the next item's
		// hash; the arithmetic wraps on overflow in the default unchecked context, and null items
		// hash as 0.
		return ((-421984451 + EqualityComparer<TFirst>.Default.GetHashCode(this.first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(this.second)) * -1521134295 + EqualityComparer<TThird>.Default.GetHashCode(this.third);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		string format = "({0}, {1}, {2})";
		// Null items become null strings, which String.Format prints as empty, so (1, null, "x")
		// gives "(1, , x)".
		object[] values = new object[]
		{
			(this.first != null) ? this.first.ToString() : null,
			(this.second != null) ? this.second.ToString() : null,
			(this.third != null) ? this.third.ToString() : null
		};
		return string.Format(null, format, values);
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly TFirst first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly TSecond second;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly TThird third;
}
