using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Triplet<T0, T1, T2>
{
	[DebuggerHidden]
	public Triplet(T0 first, T1 second, T2 third)
	{
		this.first = first;
		this.second = second;
		this.third = third;
	}

	public T0 GetFirst()
	{
		return this.first;
	}

	public T1 GetSecond()
	{
		return this.second;
	}

	public T2 GetThird()
	{
		return this.third;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		Triplet<T0, T1, T2> other = obj as Triplet<T0, T1, T2>;
		return object.ReferenceEquals(this, other) || (other != null && EqualityComparer<T0>.Default.Equals(this.first, other.first) && EqualityComparer<T1>.Default.Equals(this.second, other.second) && EqualityComparer<T2>.Default.Equals(this.third, other.third));
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		return ((-421984451 + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.second)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.third);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		string format = "({0}, {1}, {2})";
		object[] values = new object[]
		{
			(this.first != null) ? this.first.ToString() : null,
			(this.second != null) ? this.second.ToString() : null,
			(this.third != null) ? this.third.ToString() : null
		};
		return string.Format(null, format, values);
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 second;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 third;
}
