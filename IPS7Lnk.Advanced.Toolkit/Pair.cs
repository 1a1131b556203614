using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair<T0, T1>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 second;

	[DebuggerHidden]
	public Pair(T0 first, T1 second)
	{
		this.first = first;
		this.second = second;
	}

	public T0 First()
	{
		return first;
	}

	public T1 Second()
	{
		return second;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		Pair<T0, T1> other = obj as Pair<T0, T1>;
		return this == other || other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second);
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		return (-990995738 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		string firstText = first != null ? first.ToString() : null;
		string secondText = second != null ? second.ToString() : null;
		return string.Format(ResourceStrings.Get(-1055686870), firstText, secondText);
	}
}
