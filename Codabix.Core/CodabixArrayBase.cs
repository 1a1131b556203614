/*
 * Wraps an array in a read-only list whose indexer, enumerator, memory view and copies all read
 * the same backing array, and whose structural equality and hash use the array's own element-wise
 * comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorvirix;
namespace Codabix
{
	public abstract class CodabixArrayBase<T> : IReadOnlyList<T>, IStructuralEquatable
	{
		protected readonly T[] value;

		/// <summary>
		/// Rejects a null array. The array is stored without copying, so later changes the caller
		/// makes to it show through this wrapper.
		/// </summary>
		internal CodabixArrayBase(T[] value)
		{
			Guard.DenyNull(value, nameof(value), false);
			this.value = value;
		}

		public Int32 Count => this.value.Length;

		public ReadOnlyMemory<T> Memory => this.value;

		public T this[Int32 index] => this.value[index];

		public IEnumerator<T> GetEnumerator() => this.value.StaticCast<IEnumerable<T>>().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

		public void CopyTo(Int32 sourceOffset, Array buffer, Int32 bufferOffset, Int32 length)
		{
			Array.Copy(this.value, sourceOffset, buffer, bufferOffset, length);
		}

		/// <summary>
		/// Builds a new array, so the caller can change the result without affecting the wrapped
		/// one.
		/// </summary>
		public T[] ToArray() => this.Memory.ToArray();

		public Boolean Equals(Object other, IEqualityComparer comparer)
		{
			// Null, or any object that is not a CodabixArrayBase<T> with the same T, is unequal.
			CodabixArrayBase<T> o = other as CodabixArrayBase<T>;
			if (o == null)
			{
				return false;
			}
			return this.value.StaticCast<IStructuralEquatable>().Equals(o.value, comparer);
		}

		public Int32 GetHashCode(IEqualityComparer comparer) => this.value.StaticCast<IStructuralEquatable>().GetHashCode(comparer);
	}
}
