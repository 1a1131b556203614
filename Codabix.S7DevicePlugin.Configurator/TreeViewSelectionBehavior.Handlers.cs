using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

// Multiple selection in a tree: a click selects an item, Ctrl+click adds or removes it, Shift+click (or Shift+arrow key)
// selects the visible items from the anchor to it. The items' data go into SelectedItems.
public sealed partial class TreeViewSelectionBehavior
{
    private static readonly DependencyProperty OwnerProperty = DependencyProperty.RegisterAttached(
        "Owner",
        typeof(TreeViewSelectionBehavior),
        typeof(TreeViewSelectionBehavior));

    private static void OnIsItemSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var item = (TreeViewItem)d;
        var treeView = FindAncestor<TreeView>(item);
        var behavior = treeView == null ? null : (TreeViewSelectionBehavior)treeView.GetValue(OwnerProperty);
        var selectedItems = behavior?.SelectedItems;

        if (selectedItems != null)
        {
            if ((bool)e.NewValue)
            {
                if (!selectedItems.Contains(item.Header)) selectedItems.Add(item.Header);
            }
            else
            {
                selectedItems.Remove(item.Header);
            }
        }
    }

    private void TreeViewSelectionBehavior_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is Key.Up or Key.Down or Key.Home or Key.End or Key.Space && Keyboard.FocusedElement is TreeViewItem item)
        {
            this.Select(item);
        }
    }

    private void TreeViewSelectionBehavior_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        var item = FindAncestor<TreeViewItem>(e.OriginalSource as DependencyObject);

        if (item != null)
        {
            this.Select(item);
        }
    }

    private void Select(TreeViewItem item)
    {
        AssociatedObject.SetValue(OwnerProperty, this);
        var items = VisibleItems(AssociatedObject).ToList();

        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && AnchorItem != null && items.Contains(AnchorItem))
        {
            int from = items.IndexOf(AnchorItem), to = items.IndexOf(item);
            for (int i = 0; i < items.Count; i++)
            {
                SetIsItemSelected(items[i], i >= System.Math.Min(from, to) && i <= System.Math.Max(from, to));
            }
            return;
        }

        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
        {
            SetIsItemSelected(item, !GetIsItemSelected(item));
        }
        else
        {
            foreach (var other in items)
            {
                SetIsItemSelected(other, other == item);
            }
        }

        AnchorItem = item;
    }

    private static IEnumerable<TreeViewItem> VisibleItems(ItemsControl parent)
    {
        foreach (var data in parent.Items)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(data) is TreeViewItem item)
            {
                yield return item;

                if (item.IsExpanded)
                {
                    foreach (var child in VisibleItems(item)) yield return child;
                }
            }
        }
    }

    private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
    {
        while (element != null && element is not T)
        {
            element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }

        return (T)element;
    }
}
