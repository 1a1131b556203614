using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Lorvirix.Collections.ObjectModel
{
    /// <summary>
    /// Represents a collection of keyed and named objects that is read-only.
    /// </summary>
    /// <typeparam name="TKey">The type of keys.</typeparam>
    /// <typeparam name="TItem">The type of items.</typeparam>
    public class ReadOnlyKeyedCollection<TKey, TItem> : System.Collections.Generic.IList<TItem>, System.Collections.IList
        where TKey : notnull
    {
        /// <summary>
        /// Contains the internal collection.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Collections.ObjectModel.KeyedCollection<TKey, TItem> collection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyKeyedCollection{TKey, TItem}"/> class.
        /// </summary>
        /// <param name="collection">The collection to wrap.</param>
        public ReadOnlyKeyedCollection(System.Collections.ObjectModel.KeyedCollection<TKey, TItem> collection)
        {
            // The reference is stored, not copied, so later changes to the wrapped collection show
            // through this view; a null argument is rejected here rather than on first access.
            Guard.DenyNull(collection, nameof(collection));

            this.collection = collection;
        }

        /// <summary>
        /// Gets an object that equates keys.
        /// </summary>
        public System.Collections.Generic.IEqualityComparer<TKey> Comparer
        {
            // This is the key comparer of the wrapped collection, used by Contains(TKey) and the
            // key indexer.
            get => this.collection.Comparer;
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get => this.collection.Count;
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="System.Collections.Generic.ICollection{T}"/> is read-only.
        /// </summary>
        bool System.Collections.Generic.ICollection<TItem>.IsReadOnly
        {
            // The explicit interface members forward to the public properties so that every
            // interface reports the same values.
            get => this.IsReadOnly;
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="System.Collections.ICollection"/> is synchronized.
        /// </summary>
        bool System.Collections.ICollection.IsSynchronized
        {
            get => this.IsSynchronized;
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the collection.
        /// </summary>
        object System.Collections.ICollection.SyncRoot
        {
            get => this.SyncRoot;
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="System.Collections.IList"/> has a fixed size.
        /// </summary>
        bool System.Collections.IList.IsFixedSize
        {
            get => this.IsFixedSize;
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="System.Collections.IList"/> is read-only.
        /// </summary>
        bool System.Collections.IList.IsReadOnly
        {
            get => this.IsReadOnly;
        }

        /// <summary>
        /// Gets a value indicating whether the collection has a fixed size.
        /// </summary>
        public bool IsFixedSize
        {
            // Always true, because every member that would add, insert or remove items throws
            // NotSupportedException.
            get => true;
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get => true;
        }

        /// <summary>
        /// Gets a value indicating whether access to the collection is synchronized.
        /// </summary>
        public bool IsSynchronized
        {
            // KeyedCollection derives from Collection<T>, which implements the non-generic
            // ICollection explicitly, so the cast is needed to reach this member and never yields
            // null.
            get => (this.collection as System.Collections.ICollection).StaticCast<System.Collections.ICollection>().IsSynchronized;
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the collection.
        /// </summary>
        public object SyncRoot
        {
            // Forwarded so that code locking this view locks the same object as code locking the
            // wrapped collection.
            get => (this.collection as System.Collections.ICollection).StaticCast<System.Collections.ICollection>().SyncRoot;
        }

        /// <summary>
        /// Gets the element at the specified index.
        /// </summary>
        [SuppressMessage("Design", "CS8603:Mögliche Nullverweisrückgabe.", Justification = "Read-only")]
        object? System.Collections.IList.this[int index]
        {
            get
            {
                // Returns the item boxed as object; an index outside 0 to Count - 1 throws like
                // the public indexer.
                return this[index];
            }

            set
            {
                // The setter exists only to satisfy IList; writing is never allowed.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the element at the specified index.
        /// </summary>
        TItem System.Collections.Generic.IList<TItem>.this[int index]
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
        [SuppressMessage("Design", "CS8603:Mögliche Nullverweisrückgabe.", Justification = "Read-only")]
        public TItem this[int index]
        {
            get
            {
                // An index below zero or not less than Count throws ArgumentOutOfRangeException
                // from the wrapped collection.
                return this.collection[index];
            }
        }

        /// <summary>
        /// Gets the item with the specified key from the underlying <see cref="System.Collections.Generic.Dictionary{TKey, TValue}">Dictionary&lt;TKey, TItem&gt;</see>.
        /// </summary>
        [SuppressMessage("Design", "CS8603:Mögliche Nullverweisrückgabe.", Justification = "Read-only")]
        public TItem this[TKey key]
        {
            get
            {
                // A missing key throws KeyNotFoundException; call Contains(TKey) first when
                // absence is expected.
                return this.collection[key];
            }
        }

        /// <summary>
        /// Gets a value indicating whether the specified key is in the collection.
        /// </summary>
        public bool Contains(TKey key)
        {
            return this.collection.Contains(key);
        }

        /// <summary>
        /// Determines whether an element is in the collection.
        /// </summary>
        public bool Contains(TItem item)
        {
            // Compares items with the default equality of TItem, not with the key comparer, so it
            // can disagree with Contains(TKey).
            return this.collection.Contains(item);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Non-generic enumeration reuses the generic enumerator, so both visit items in the
            // same order.
            return this.GetEnumerator();
        }

        /// <summary>
        /// Adds an item to a collection.
        /// </summary>
        int System.Collections.IList.Add(object? item)
        {
            // Every mutating interface member throws NotSupportedException, which matches
            // IsReadOnly and IsFixedSize returning true.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether an element is in the collection.
        /// </summary>
        bool System.Collections.IList.Contains(object? item)
        {
            // The cast throws InvalidCastException for an object that is not a TItem; null passes
            // through when TItem is a reference type.
            return this.Contains((TItem)item!);
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        void System.Collections.IList.Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines the index of a specified item in the collection.
        /// </summary>
        int System.Collections.IList.IndexOf(object? item)
        {
            // Same cast rule as Contains(object); a TItem that is not present gives -1.
            return this.IndexOf((TItem)item!);
        }

        /// <summary>
        /// Inserts an item into the collection at the specified index.
        /// </summary>
        void System.Collections.IList.Insert(int index, object? item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        void System.Collections.IList.Remove(object? item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        void System.Collections.IList.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies the elements of the collection to an array, starting at a particular array index.
        /// </summary>
        public void CopyTo(TItem[] array, int arrayIndex)
        {
            // A null array, a negative index or too little room after arrayIndex makes the wrapped
            // collection throw.
            this.collection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        void System.Collections.Generic.ICollection<TItem>.Add(TItem item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        void System.Collections.Generic.ICollection<TItem>.Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the collection.
        /// </summary>
        bool System.Collections.Generic.ICollection<TItem>.Remove(TItem item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies the elements of the collection to an array, starting at a particular array index.
        /// </summary>
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            // Succeeds only when the array really is a TItem[] or, for reference types, an array
            // covariant with it; any other array throws InvalidCastException.
            this.CopyTo((TItem[])(object)array, index);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public System.Collections.Generic.IEnumerator<TItem> GetEnumerator()
        {
            // Enumeration is delegated to the wrapped collection, so its rules for changes during
            // enumeration apply.
            return this.collection.GetEnumerator();
        }

        /// <summary>
        /// Returns the index of the specified item.
        /// </summary>
        public int IndexOf(TItem item)
        {
            // Uses the default equality of TItem and returns -1 when the item is absent.
            return this.collection.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item into the collection at the specified index.
        /// </summary>
        void System.Collections.Generic.IList<TItem>.Insert(int index, TItem value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        void System.Collections.Generic.IList<TItem>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
    }
}
