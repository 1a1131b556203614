/*
 * Presents a read-only list whose items are computed by applying a function to the source list's
 * items on each access, without storing the results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Lorvirix.Licensing
{
	internal sealed class MappedReadOnlyList<TSource, TResult> : IReadOnlyList<TResult>
	{
		private readonly IReadOnlyList<TSource> source;
		private readonly Func<TSource, TResult> func;

		public MappedReadOnlyList(IReadOnlyList<TSource> source, Func<TSource, TResult> func)
		{
			Guard.DenyNull(source, nameof(source), false);
			Guard.DenyNull(func, nameof(func), false);

			this.source = source;
			this.func = func;
		}

		/// <summary>
		/// Each read calls the function again, so reading one index twice runs it twice.
		/// </summary>
		public TResult this[Int32 index] => this.func(this.source[index]);
		public Int32 Count => this.source.Count;

		public IEnumerator<TResult> GetEnumerator()
		{
			foreach (TSource element in this.source)
			{
				yield return this.func(element);
			}
		}
		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}
}
