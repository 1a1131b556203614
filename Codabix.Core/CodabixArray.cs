/*
 * Wraps a typed array as a Codabix value by rejecting null elements of reference types and
 * enforcing a length cap. It exposes the elements through an object-typed read-only list and
 * enumerator for the non-generic ICodabixArray view. Byte arrays get the larger blob limit, so
 * CodabixBlob.MaxValueStringAndBlobLength governs both kinds of byte data.
 */
namespace Codabix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Runtime.CompilerServices;

    public sealed class CodabixArray<T> : CodabixArrayBase<T>, ICodabixArray
    {
        public CodabixArray(params T[] values) : base(values)
        {
            // The null scan runs only for reference element types and reports the first null
            // index, e.g. { "a", null } fails at index 1.
            if (!typeof(T).IsValueType)
            {
                for (var i = 0; i < values.Length; i++)
                {
                    if (values[i] is null)
                    {
                        throw new ArgumentNullException("element at array index " + i.ToString(CultureInfo.InvariantCulture) + " is null");
                    }
                }
            }

            this.isByteArray = typeof(T) == typeof(byte);
            // Example: a byte array of 200000 elements passes because its limit is 1000000, while
            // an int array of the same length throws because its limit is 100000.
            var maxArrayLength = this.isByteArray ? CodabixBlob.MaxValueStringAndBlobLength : CodabixArray<T>.MaxArrayLength;
            if (this.value.Length > maxArrayLength)
            {
                throw new ArgumentException($"array length is maximum {maxArrayLength}");
            }
        }

        public const int MaxArrayLength = 100000;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool isByteArray;

        public bool IsByteArray
        {
            get
            {
                return this.isByteArray;
            }
        }

        /// <summary>
        /// Value-type elements are boxed on each indexer access and on each step of the enumerator
        /// below.
        /// </summary>
        object IReadOnlyList<object>.this[int index] => this.value[index];

        IEnumerator<object> IEnumerable<object>.GetEnumerator()
        {
            foreach (var value in this.value)
            {
                yield return value;
            }
        }

        Array ICodabixArray.ToArray() => this.ToArray();
        public override string ToString()
        {
            return $"CodabixArray<{typeof(T).Name}>({value.Length}";
        }
    }
}
