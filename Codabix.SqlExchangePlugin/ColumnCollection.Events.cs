using Codabix.EntityModel;
using System.Collections.Specialized;
using System.ComponentModel;

internal partial class ColumnCollection
{
  /// <summary>
  /// Gets or sets the name of the node of a new item (an item that has its node is named by it).
  /// </summary>
  internal string? NodeName { get; set; }

  /// <inheritdoc/>
  protected override string EntityName => NodeName ?? Binding.Node?.Name ?? base.EntityName;

  /// <inheritdoc/>
  protected override bool HasEntityName => NodeName != null || base.HasEntityName;

  /// <summary>
  /// Gets or sets the value type of the node of a new item: it is then a value node.
  /// </summary>
  internal Codabix.CodabixType? NodeValueType { get; set; }

  /// <inheritdoc/>
  protected override CodabixEntityType EntityType => NodeValueType != null ? CodabixEntityType.GetType(Codabix.CodabixNodeType.Value, null!, NodeValueType) : base.EntityType;

  /// <inheritdoc/>
  protected override bool HasEntityValueType => NodeValueType != null || base.HasEntityValueType;

    private void RaiseRecursiveEvent(NotifyCollectionChangedRecursiveEventArgs e) => CollectionChangedRecursive?.Invoke(this, e);

    private void RaiseRecursiveEvent(PropertyChangedRecursiveEventArgs e) => PropertyChangedRecursive?.Invoke(this, e);

    private void RaiseRecursiveEvent(PropertyChangingRecursiveEventArgs e) => PropertyChangingRecursive?.Invoke(this, e);
}

internal sealed partial class ColumnCollection2
{
    private void OnCollectionChangedRecursive(NotifyCollectionChangedRecursiveEventArgs e) => CollectionChangedRecursive?.Invoke(this, e);

    private void OnPropertyChangedRecursive(PropertyChangedRecursiveEventArgs e) => PropertyChangedRecursive?.Invoke(this, e);

    private void OnPropertyChangingRecursive(PropertyChangingRecursiveEventArgs e) => PropertyChangingRecursive?.Invoke(this, e);
}
