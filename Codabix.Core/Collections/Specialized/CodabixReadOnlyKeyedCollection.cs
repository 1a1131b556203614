using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lorvirix;

namespace Codabix.Collections.Specialized
{
    /// <summary>
    /// Provides a read-only wrapper around a <see cref="KeyedCollection{TKey,TItem}"/>.
    /// <para>
    /// It contains a single public constructor that only allows users to specify the collection that is being wrapped by the 
    /// CodabixReadOnlyKeyedCollection. Members of the list interfaces that might modify the underlying collection are implemented 
    /// explicitly and throw a NotSupportedException.
    /// </para>
    /// </summary>
    [Serializable()]
    public class CodabixReadOnlyKeyedCollection<TKey, TItem> : IList<TItem>, IList
    {
        private KeyedCollection<TKey, TItem> collection;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/> class that wraps around the original specified <see cref="KeyedCollection{TKey,TItem}"/>.
        /// </summary>
        /// <param name="collection">The <see cref="KeyedCollection{TKey,TItem}"/> that will be wrapped.</param>
        public CodabixReadOnlyKeyedCollection(KeyedCollection<TKey, TItem> collection)
        {
            Guard.DenyNull(collection, nameof(collection), false);
            this.collection = collection;	
        }

        #region Indexers

        /// <summary>
        /// Gets the equality comparer that is used to determine equality of keys in the wrapped <see cref="KeyedCollection{TKey,TItem}"/>.
        /// </summary>
        /// <value>The <see cref="IEqualityComparer{TKey}"/> of the wrapped <see cref="KeyedCollection{TKey,TItem}"/>.</value>
        public IEqualityComparer<TKey> Comparer
        {
            get { return this.collection.Comparer; }
        }

        /// <summary>
        /// Gets the number of items in the read-only <see cref="KeyedCollection{TKey,TItem}"/>.
        /// </summary>
        /// <value>The number of items in the read-only KeyedCollection wrapper.</value>
        public int Count
        {
            get { return this.collection.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ICollection{TItem}"/> is read-only.
        /// </summary>
        /// <value>This method always returns <see langword="true"/>.</value>
        bool ICollection<TItem>.IsReadOnly
        {
            get { return IsReadOnly; }
        }

        /// <summary>
        /// Gets a value indicating whether access to the <see cref="ICollection"/> is synchronized (thread-safe).
        /// </summary>
        /// <value>true if access to the wrapped collection is synchronized (thread-safe); otherwise, false.</value>
        bool ICollection.IsSynchronized
        {
            get { return IsSynchronized; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the <see cref="ICollection"/>.
        /// </summary>
        /// <value>An object that can be used to synchronize access to the <see cref="ICollection"/>.</value>
        object ICollection.SyncRoot
        {
            get { return SyncRoot; }
        }


        /// <summary>
        /// Gets a value indicating whether the <see cref="IList"/> has a fixed size.
        /// </summary>
        /// <value>This method always returns <see langword="true"/>.</value>
        bool IList.IsFixedSize
        {
            get { return IsFixedSize; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="IList"/> is read-only.
        /// </summary>
        /// <value>This method always returns <see langword="true"/>.</value>
        bool IList.IsReadOnly
        {
            get { return IsReadOnly; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="IList"/> has a fixed size.
        /// </summary>
        /// <value>true if the <see cref="IList"/> has a fixed size; otherwise, false.</value>
        public bool IsFixedSize
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="IList"/> is read-only.
        /// </summary>
        /// <value>true if the <see cref="IList"/> is read-only; otherwise, false.</value>
        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether access to the <see cref="KeyedCollection{TKey,TItem}"/> is synchronized (thread-safe).
        /// </summary>
        /// <value>true if access to the <see cref="KeyedCollection{TKey,TItem}"/> is synchronized (thread-safe); otherwise, false.</value>
        public bool IsSynchronized
        {
            get { return ((ICollection)this.collection).IsSynchronized; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the <see cref="KeyedCollection{TKey,TItem}"/>.
        /// </summary>
        /// <value>An object that can be used to synchronize access to the <see cref="KeyedCollection{TKey,TItem}"/>.</value>
        public object SyncRoot
        {
            get { return ((ICollection)this.collection).SyncRoot; }
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the element at the specified index. Setting an element is not supported by CodabixReadOnlyKeyedCollection.
        /// </summary>
        /// <exception cref="NotSupportedException">The property is set.</exception>
        TItem IList<TItem>.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get.</param>
        /// <returns>The element at the specified index.</returns>
        public TItem this[int index]
        {
            get { return this.collection[index]; }
        }

        /// <summary>
        /// Gets the element with the specified key.
        /// </summary>
        /// <param name="key">The key of the element to get.</param>
        /// <returns>The element with the specified key.</returns>
        public TItem this[TKey key]
        {
            get { return this.collection[key]; }
        }
        #endregion Indexers

        #region Public Methods

        /// <summary>
        /// Determines whether a key is in the <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>.
        /// </summary>
        /// <param name="key">The key to locate in the <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>.</param>
        /// <returns>true if the key is in the <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>; otherwise, false.</returns>
        public bool Contains(TKey key)
        {
            return this.collection.Contains(key);
        }

        /// <summary>
        /// Determines whether a value is in the <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>.
        /// </summary>
        /// <param name="item">The value to locate in the <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>.</param>
        /// <returns>true if the item is in the <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>; otherwise, false.</returns>
        public bool Contains(TItem item)
        {
            return this.collection.Contains(item);
        }

        #endregion Public Methods

        #region Interface Implementations

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// This method always throws a <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="item">This parameter is ignored.</param>
        /// <exception cref="NotSupportedException">This method always throws a <see cref="NotSupportedException"/>.</exception>
        int IList.Add(object item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether an element is in the <see cref="IList"/>.
        /// </summary>
        /// <param name="item">The value to locate in the <see cref="IList"/>.</param>
        /// <returns><see langword="true"/> if the <see cref="object"/> is found in the <see cref="IList"/>; otherwise, <see langword="false"/>.</returns>
        bool IList.Contains(object item)
        {
            return Contains((TItem)item);
        }

        /// <summary>
        /// This method always throws a <see cref="NotSupportedException"/>.
        /// </summary>
        void IList.Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="IList"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="IList"/>.</param>
        /// <returns>The index of <paramref name="item"/> if found in the <see cref="IList"/>; otherwise, -1.</returns>
        int IList.IndexOf(object item)
        {
            return IndexOf((TItem)item);
        }

        /// <summary>
        /// This method always throws a <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="index">This parameter is ignored.</param>
        /// <param name="item">This parameter is ignored.</param>
        void IList.Insert(int index, object item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method always throws a <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="item">This parameter is ignored.</param>
        void IList.Remove(object item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method always throws a <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="index">This parameter is ignored.</param>
        void IList.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies the entire <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/> to a compatible one-dimensional array, starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">The one-dimensional System.Array that is the destination of the elements copied from <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>. The System.Array must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="arrayIndex"/> is less than zero.</exception>
        public void CopyTo(TItem[] array, int arrayIndex) 
        {
            this.collection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// This method always throws a <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="item">This parameter is ignored.</param>
        /// <exception cref="NotSupportedException">This method always throws a <see cref="NotSupportedException"/>.</exception>
        void ICollection<TItem>.Add(TItem item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method is not supported and always throws a <see cref="NotSupportedException"/>.
        /// </summary>
        /// <exception cref="NotSupportedException">This method always throws a <see cref="NotSupportedException"/>.</exception>
        void ICollection<TItem>.Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method is not supported and always throws a <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="item">This parameter is ignored.</param>
        bool ICollection<TItem>.Remove(TItem item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies the entire <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/> to a compatible one-dimensional array, starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">The one-dimensional System.Array that is the destination of the elements copied from <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>. The System.Array must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is less than zero.</exception>
        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)this.collection).CopyTo(array, index);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>.
        /// </summary>
        /// <returns>An <see cref="IEnumerator{TItem}"/> for the <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>.</returns>
        public IEnumerator<TItem> GetEnumerator()
        {
            return this.collection.GetEnumerator();
        }

        /// <summary>
        /// Searches for the specified object and returns the zero-based index of the first occurrence within the entire <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>.</param>
        /// <returns>The zero-based index of the first occurrence of <paramref name="item"/> within the entire <see cref="CodabixReadOnlyKeyedCollection{TKey,TItem}"/>, if found; otherwise, -1.</returns>
        public int IndexOf(TItem item)
        {
            return this.collection.IndexOf(item);
        }

        /// <summary>
        ///  This method is not supported and always throws a <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="index">This parameter is ignored</param>
        /// <param name="value">This parameter is ignored</param>
        void IList<TItem>.Insert(int index, TItem value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method always throws a <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="index">This parameter is ignored.</param>
        void IList<TItem>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        #endregion Interface Implementations
    }
}
