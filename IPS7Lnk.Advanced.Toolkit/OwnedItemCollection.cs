using System.Collections.ObjectModel;
using System.Diagnostics;

internal sealed class OwnedItemCollection : Collection<SymbolicBlock>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SymbolicBlock owner;

    public OwnedItemCollection()
    {
    }

    /// <summary>
    /// Without an owner, the collection never touches item ownership.
    /// </summary>
    public OwnedItemCollection(SymbolicBlock owner) : this()
    {
        this.owner = owner;
    }

    protected override void ClearItems()
    {
        if (owner != null)
        {
            foreach (SymbolicBlock item in Items)
            {
                item.SetOwnerNoEvent(null);
            }
        }
        base.ClearItems();
    }

    protected override void InsertItem(int index, SymbolicBlock item)
    {
        // The owner is set only after the insert succeeds, so a failed insert leaves the item
        // unowned.
        base.InsertItem(index, item);
        if (owner != null)
        {
            item.SetOwnerNoEvent(owner);
        }
    }

    protected override void RemoveItem(int index)
    {
        if (owner != null)
        {
            Items[index].SetOwnerNoEvent(null);
        }
        base.RemoveItem(index);
    }

    protected override void SetItem(int index, SymbolicBlock item)
    {
        // The replaced item is released before the new item is stored and then claimed.
        if (owner != null)
        {
            Items[index].SetOwnerNoEvent(null);
        }
        base.SetItem(index, item);
        if (owner != null)
        {
            item.SetOwnerNoEvent(owner);
        }
    }
}
