/*
 * Keeps each VariableViewModel's Parent in step with its membership. An item gets the collection's
 * owner when it is inserted or set, and null when it is removed, replaced or cleared; in a
 * collection without an owner, members get Parent null.
 */
using System.Collections.ObjectModel;
using Lorvirix;

internal sealed class VariableCollection : ObservableCollection<VariableViewModel>
{
    private VariableViewModel owner;

    public VariableCollection()
    {
    }

    public VariableCollection(VariableViewModel owner)
        : this()
    {
        Guard.DenyNull(owner, nameof(owner), false);
        this.owner = owner;
    }

    public VariableViewModel Owner
    {
        get { return this.owner; }
    }

    protected override void ClearItems()
    {
        // Parents are cleared from a snapshot while the items are still present; the base call
        // then empties the list and raises one Reset notification.
        VariableViewModel[] items = new VariableViewModel[this.Items.Count];
        this.Items.CopyTo(items, 0);
        foreach (VariableViewModel item in items)
        {
            item.Parent = null;
        }

        base.ClearItems();
    }

    protected override void InsertItem(int index, VariableViewModel item)
    {
        base.InsertItem(index, item);
        item.Parent = this.owner;
    }

    protected override void RemoveItem(int index)
    {
        VariableViewModel item = this.Items[index];
        base.RemoveItem(index);
        item.Parent = null;
    }

    protected override void SetItem(int index, VariableViewModel item)
    {
        // If an item is set at its own index, it is first detached and then reattached, so it ends
        // with Parent equal to owner.
        VariableViewModel oldItem = this.Items[index];
        base.SetItem(index, item);
        oldItem.Parent = null;
        item.Parent = this.owner;
    }
}
