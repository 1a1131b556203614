/*
 * Exposes a KeyedCollection as a read-only list that can still be searched by key. Every read,
 * count and enumeration is forwarded to the wrapped collection on each call, so items added to or
 * removed from it later show through this view. Each mutating member of IList, IList<TItem> and
 * ICollection<TItem> throws NotSupportedException instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lorvirix.Collections.ObjectModel;

internal class ReadOnlyKeyedCollection<TKey, TItem> : IList<TItem>, IList
{
    /// <summary>
    /// Holds the wrapped collection by reference; this class keeps no items of its own.
    /// </summary>
    private KeyedCollection<TKey, TItem> _keyedCollection;
    public ReadOnlyKeyedCollection(KeyedCollection<TKey, TItem> keyedCollection)
    {
        Guard.DenyNull(keyedCollection, nameof(keyedCollection));

        _keyedCollection = keyedCollection;
    }

    /// <summary>
    /// Returns the wrapped collection's key comparer, which decides whether two keys match in
    /// this[TKey] and Contains(TKey).
    /// </summary>
    public IEqualityComparer<TKey> Comparer => _keyedCollection.Comparer;
    #region Collection
    public int Count => _keyedCollection.Count;
    bool ICollection<TItem>.IsReadOnly => IsReadOnly;
    bool ICollection.IsSynchronized => _keyedCollection.StaticCast<ICollection>().IsSynchronized;
    object ICollection.SyncRoot => _keyedCollection.StaticCast<ICollection>().SyncRoot;
    #endregion
    #region IList
    /// <summary>
    /// The non-generic and generic indexers forward reads to the public position indexer and throw
    /// on any set.
    /// </summary>
    object? IList.this[int index]
    {
        get => this[index];
        set => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    }
    TItem IList<TItem>.this[int index]
    {
        get => this[index];
        set => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    }
    public TItem this[int index] => _keyedCollection[index];
    /// <summary>
    /// Looks up by key rather than position; as with KeyedCollection, an absent key throws
    /// KeyNotFoundException instead of returning a default.
    /// </summary>
    public TItem this[TKey key] => _keyedCollection[key];
    public bool Contains(TKey key) => _keyedCollection.Contains(key);
    public bool Contains(TItem item) => _keyedCollection.Contains(item);
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    int IList.Add(object? value) => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    /// <summary>
    /// The object is cast to TItem before the search, so a value of another type throws
    /// InvalidCastException rather than returning false.
    /// </summary>
    bool IList.Contains(object? value) => Contains((TItem)value!);
    void IList.Clear() => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    int IList.IndexOf(object? value) => IndexOf((TItem)value!);
    void IList.Insert(int index, object? value) => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    void IList.Remove(object? value) => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    void IList.RemoveAt(int index) => throw new NotSupportedException("Cannot modify ReadOnlyCollection");

    /// <summary>
    /// Both flags are fixed at true because every path that would add, remove or replace an item
    /// throws.
    /// </summary>
    public bool IsFixedSize => true;
    public bool IsReadOnly => true;
    public bool IsSynchronized => _keyedCollection.StaticCast<ICollection>().IsSynchronized;
    public object SyncRoot => _keyedCollection.StaticCast<ICollection>().SyncRoot;
    public void CopyTo(TItem[] array, int index) => _keyedCollection.CopyTo(array, index);
    void ICollection<TItem>.Add(TItem item) => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    void ICollection<TItem>.Clear() => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    bool ICollection<TItem>.Remove(TItem item) => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    void ICollection.CopyTo(Array array, int index) => _keyedCollection.StaticCast<ICollection>().CopyTo(array, index);
    public IEnumerator<TItem> GetEnumerator() => _keyedCollection.GetEnumerator();
    #endregion
    #region IList<TItem>
    public int IndexOf(TItem item) => _keyedCollection.IndexOf(item);
    void IList<TItem>.Insert(int index, TItem item) => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    void IList<TItem>.RemoveAt(int index) => throw new NotSupportedException("Cannot modify ReadOnlyCollection");
    #endregion
}
