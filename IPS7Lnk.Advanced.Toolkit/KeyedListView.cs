/*
 * Presents a KeyedCollection as a read-only list. Count, positional indexing, search, copy and
 * enumeration forward to the wrapped collection, so the view shows later changes to it. GetByKey
 * and ContainsKey give lookup by key. Every member that would change the list throws
 * NotSupportedException with the same resource message, whether it is reached through IList,
 * IList<TItem> or ICollection<TItem>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

/// <summary>
/// Provides a read-only list view of a keyed collection.
/// </summary>
internal sealed partial class KeyedListView<TKey, TItem> : IList<TItem>, ICollection<TItem>, IEnumerable<TItem>, IEnumerable, IList, ICollection
{
    #region 私有字段

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private KeyedCollection<TKey, TItem> collection;

    #endregion

    #region 构造函数

    public KeyedListView(KeyedCollection<TKey, TItem> collection)
    {
        // A null collection is rejected at once, so each member below can use the field without a
        // null check.
        Guard.ArgumentNotNull(collection, ResourceStrings.GetString(-1055695436), false);
        this.collection = collection;
    }

    #endregion

    #region 公开属性

    public int Count
    {
        get
        {
            // Read on every call, so the count follows additions and removals made to the wrapped
            // collection.
            return collection.Count;
        }
    }

    bool ICollection<TItem>.IsReadOnly
    {
        get
        {
            // IsReadOnlyAlways returns true, so callers that check this flag never attempt a
            // mutation.
            return IsReadOnlyAlways();
        }
    }

    bool ICollection.IsSynchronized
    {
        get
        {
            return GetIsSynchronized();
        }
    }

    object ICollection.SyncRoot
    {
        get
        {
            return GetSyncRoot();
        }
    }

    bool IList.IsFixedSize
    {
        get
        {
            return IsFixedSizeAlways();
        }
    }

    bool IList.IsReadOnly
    {
        get
        {
            return IsReadOnlyAlways();
        }
    }

    object IList.this[int index]
    {
        get
        {
            // Reads through the typed indexer and boxes the item; only the setter is blocked.
            return this[index];
        }
        set
        {
            throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
        }
    }

    TItem IList<TItem>.this[int index]
    {
        get
        {
            return this[index];
        }
        set
        {
            throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
        }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TItem this[int index]
    {
        get
        {
            // The cast selects the positional indexer of Collection<TItem>, so index is always a
            // position and never a key, whatever TKey is; an index outside 0 to Count - 1 throws
            // ArgumentOutOfRangeException.
            return ((Collection<TItem>)collection)[index];
        }
    }

    #endregion

    #region 公开方法

    public IEqualityComparer<TKey> GetKeyComparer()
    {
        // Returns the comparer the wrapped collection uses for key lookups in GetByKey and
        // ContainsKey.
        return collection.Comparer;
    }

    public bool IsFixedSizeAlways()
    {
        return true;
    }

    public bool IsReadOnlyAlways()
    {
        return true;
    }

    public TItem GetByKey(TKey key)
    {
        // The KeyedCollection key indexer throws KeyNotFoundException when no item has this key.
        return collection[key];
    }

    public bool ContainsKey(TKey key)
    {
        return collection.Contains(key);
    }

    public bool Contains(TItem item)
    {
        // The cast picks Collection<TItem>.Contains, which compares items, rather than
        // KeyedCollection.Contains, which looks up a key.
        return ((Collection<TItem>)collection).Contains(item);
    }

    public void CopyTo(TItem[] array, int arrayIndex)
    {
        collection.CopyTo(array, arrayIndex);
    }

    public IEnumerator<TItem> GetEnumerator()
    {
        return collection.GetEnumerator();
    }

    public int IndexOf(TItem item)
    {
        // Returns -1 when the item is not in the collection.
        return collection.IndexOf(item);
    }

    #endregion

    #region 显式接口实现

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    int IList.Add(object value)
    {
        throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
    }

    bool IList.Contains(object value)
    {
        // The cast to TItem throws InvalidCastException for a value of another type instead of
        // returning false.
        return Contains((TItem)value);
    }

    void IList.Clear()
    {
        throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
    }

    int IList.IndexOf(object value)
    {
        return IndexOf((TItem)value);
    }

    void IList.Insert(int index, object value)
    {
        throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
    }

    void IList.Remove(object value)
    {
        throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
    }

    void IList.RemoveAt(int index)
    {
        throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
    }

    void ICollection<TItem>.Add(TItem item)
    {
        throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
    }

    void ICollection<TItem>.Clear()
    {
        throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
    }

    bool ICollection<TItem>.Remove(TItem item)
    {
        throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
    }

    void ICollection.CopyTo(Array array, int index)
    {
        // Only an array whose runtime type is TItem[] can be cast here; any other Array makes the
        // cast throw InvalidCastException before anything is copied.
        CopyTo((TItem[])array, index);
    }

    void IList<TItem>.Insert(int index, TItem item)
    {
        throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
    }

    void IList<TItem>.RemoveAt(int index)
    {
        throw new NotSupportedException(ResourceStrings.GetString(-1055695483));
    }

    #endregion
}
