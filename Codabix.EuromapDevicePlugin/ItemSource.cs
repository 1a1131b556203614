/*
 * Config flag, with true passed to the base flag, that supplies an item list either directly or
 * through a factory, plus an optional callback.
 */
using System;

internal sealed partial class ItemSource : ConfigFlag
{
    private readonly Func<ReadOnlyItemList2> itemsFactory;
    private readonly Action callback;

    private ReadOnlyItemList2 items;

    public ItemSource(ReadOnlyItemList2 items, Func<ReadOnlyItemList2> itemsFactory = null, Action callback = null) : base(true)
    {
        // At least one of items or factory is required. Items may be null only when a factory is
        // given.
        if (items == null && itemsFactory == null)
            throw new ArgumentException();

        this.SetItems(items);
        this.itemsFactory = itemsFactory;
        this.callback = callback;
    }
}
