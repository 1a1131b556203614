/*
 * Adds its own selection tracking to a TreeView. Each TreeViewItem can carry an IsItemSelected
 * flag, SelectedItems is a bindable IList, and a private AnchorItem holds a TreeViewItem reference
 * on the behavior itself. Key-down and left-button-up handlers are hooked while the behavior is
 * attached and unhooked when it detaches.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Lorvirix;

public sealed partial class TreeViewSelectionBehavior : Behavior<TreeView>
{
    /// <summary>
    /// Every change to an item's flag runs OnIsItemSelectedChanged; the flag defaults to false
    /// because no default value is given.
    /// </summary>
    public static readonly DependencyProperty IsItemSelectedProperty = DependencyProperty.RegisterAttached(
        "IsItemSelected",
        typeof(bool),
        typeof(TreeViewSelectionBehavior),
        new FrameworkPropertyMetadata(new PropertyChangedCallback(OnIsItemSelectedChanged)));

    public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
        "SelectedItems",
        typeof(IList),
        typeof(TreeViewSelectionBehavior));

    /// <summary>
    /// Registered as a private, non-attached property, so it is stored on each behavior instance
    /// rather than on tree items.
    /// </summary>
    private static readonly DependencyProperty AnchorProperty = DependencyProperty.Register(
        "AnchorItem",
        typeof(TreeViewItem),
        typeof(TreeViewSelectionBehavior));

    public IList SelectedItems
    {
        get { return (IList)GetValue(SelectedItemsProperty); }
        set { SetValue(SelectedItemsProperty, value); }
    }

    private TreeViewItem AnchorItem
    {
        get { return (TreeViewItem)GetValue(AnchorProperty); }
        set { SetValue(AnchorProperty, value); }
    }

    public static bool GetIsItemSelected(TreeViewItem item)
    {
        Guard.DenyNull(item, nameof(item), false);
        return (bool)item.GetValue(IsItemSelectedProperty);
    }

    public static void SetIsItemSelected(TreeViewItem item, bool value)
    {
        Guard.DenyNull(item, nameof(item), false);
        item.SetValue(IsItemSelectedProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        // The true argument makes the handlers run even for events that the TreeView or its items
        // have already marked handled.
        AssociatedObject.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(TreeViewSelectionBehavior_KeyDown), true);
        AssociatedObject.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(TreeViewSelectionBehavior_MouseLeftButtonUp), true);
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        // A new delegate for the same method and instance compares equal, so these calls remove
        // the handlers added in OnAttached.
        AssociatedObject.RemoveHandler(UIElement.KeyDownEvent, new KeyEventHandler(TreeViewSelectionBehavior_KeyDown));
        AssociatedObject.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(TreeViewSelectionBehavior_MouseLeftButtonUp));
    }
}
