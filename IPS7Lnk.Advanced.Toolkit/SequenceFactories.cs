/*
 * Groups three integer sequence classes, each of which records its creating thread's managed id
 * and a state number given at construction.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using IPS7Lnk.Advanced;

internal static class SequenceFactories
{
	/// <summary>
	/// Holds a state, a current value, a stored value, an index and a source enumerator of ints,
	/// plus a public Value field.
	/// </summary>
	internal sealed class IntSequenceOne : IValueSequence<int>, IValueSource, IValueEnumerator<int>, IRefreshable, IValueSlot
	{
		[DebuggerHidden]
		public IntSequenceOne(int state)
		{
			this.state = state;
			// Captured once at construction from the thread running the constructor.
			this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		public int Value;

		private int state;

		private int current;

		private int initialThreadId;

		private int value;

		private int index;

		private IValueEnumerator<int> source;
	}

	/// <summary>
	/// Holds the same fields as the first class, plus count and item.
	/// </summary>
	internal sealed class IntSequenceTwo : IValueSequence<int>, IValueSource, IValueEnumerator<int>, IRefreshable, IValueSlot
	{
		[DebuggerHidden]
		public IntSequenceTwo(int state)
		{
			this.state = state;
			this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		public int Value;

		private int state;

		private int current;

		private int initialThreadId;

		private int value;

		private int count;

		private int index;

		private IValueEnumerator<int> source;

		private int item;
	}

	/// <summary>
	/// Keeps only state, current, index and the creating thread id, with no source or value fields.
	/// </summary>
	internal sealed class IntSequenceThree : IValueSequence<int>, IValueSource, IValueEnumerator<int>, IRefreshable, IValueSlot
	{
		[DebuggerHidden]
		public IntSequenceThree(int state)
		{
			this.state = state;
			this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		private int state;

		private int current;

		private int initialThreadId;

		private int index;
	}
}
