/*
 * Holds one shared counter, created when CounterHolder is first initialized and set up through
 * Initialize with a starting value of zero.
 */
using System;
namespace Lorvirix.Licensing
{
	internal static partial class CounterHolder
	{
		private static Counter counter = new Counter();

		private sealed partial class Counter
		{
			private Int32 first;
			private Int32 second;

			internal Counter()
			{
				this.Initialize(0L);
			}
		}
	}
}
