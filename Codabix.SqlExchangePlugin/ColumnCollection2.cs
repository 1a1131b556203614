/*
 * Relays this collection's own change notifications as recursive notifications. Each override
 * wraps the standard event arguments together with this collection and passes them to the matching
 * recursive handler. For the two "changed" notifications, the base handler runs first and the
 * recursive one second. For "changing", the order is reversed. So the recursive notice of a
 * pending change comes before the base notification, and the notice of a completed change comes
 * after it.
 */
using Codabix.EntityModel;
using System.Collections.Specialized;
using System.ComponentModel;

/// <summary>
/// Represents a collection of columns of a table.
/// </summary>
[CodabixEntity(Name = "ColumnsSet", KeyType = CodabixEntityKeyType.Index, Description = "Defines the different columns associated with the table as array values.")]
internal sealed partial class ColumnCollection2 : CodabixEntityObjectCollection<ColumnEntity>, INotifyPropertyChangingRecursive, INotifyPropertyChangedRecursive, INotifyCollectionChangedRecursive
{

  /// <inheritdoc/>
  public event NotifyCollectionChangedRecursiveEventHandler? CollectionChangedRecursive;

  /// <inheritdoc/>
  public event PropertyChangedRecursiveEventHandler? PropertyChangedRecursive;

  /// <inheritdoc/>
  public event PropertyChangingRecursiveEventHandler? PropertyChangingRecursive;

  /// <inheritdoc/>
  protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
  {
    base.OnCollectionChanged(e);

    var childArgs = NotifyCollectionChangedRecursiveEventArgs.From(this, e);
    OnCollectionChangedRecursive(childArgs);
  }

  /// <inheritdoc/>
  protected override void OnPropertyChanged(PropertyChangedEventArgs e)
  {
    base.OnPropertyChanged(e);

    var childArgs = PropertyChangedRecursiveEventArgs.From(this, e);
    OnPropertyChangedRecursive(childArgs);
  }

  /// <inheritdoc/>
  protected override void OnPropertyChanging(PropertyChangingEventArgs e)
  {
    // The recursive notice is sent before the base call here, the reverse of the order in the two
    // "changed" overrides.
    var childArgs = PropertyChangingRecursiveEventArgs.From(this, e);
    OnPropertyChangingRecursive(childArgs);
    base.OnPropertyChanging(e);
  }
}
