using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

internal abstract class ObservableKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>, INotifyCollectionChanged
{
    protected ObservableKeyedCollection()
    {
    }

    protected ObservableKeyedCollection(IEqualityComparer<TKey> comparer) : base(comparer)
    {
    }

    protected ObservableKeyedCollection(IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold) : base(comparer, dictionaryCreationThreshold)
    {
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    protected override void ClearItems()
    {
        // Clear raises a single Reset without the removed items, so listeners must re-read the
        // whole collection.
        base.ClearItems();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    protected override void InsertItem(int index, TItem item)
    {
        base.InsertItem(index, item);
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
    }

    protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        // The handler is copied to a local so an unsubscribe between the null check and the call
        // cannot null it.
        NotifyCollectionChangedEventHandler handler = CollectionChanged;

        if (handler != null)
        {
            handler(this, e);
        }
    }

    protected override void RemoveItem(int index)
    {
        // The item is read before removal so the Remove event can carry it and its old index.
        TItem item = Items[index];

        base.RemoveItem(index);
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
    }

    protected override void SetItem(int index, TItem item)
    {
        TItem oldItem = Items[index];

        base.SetItem(index, item);
        // Events fire after the base change. Replace reports the new item, the replaced one and
        // the position.
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, Items[index], oldItem, index));
    }
}
