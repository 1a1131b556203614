internal abstract partial class ExchangeOperation
{
    private NodeCommandHost.NodeCommandAdapter _nodeCommand = null!;

    /// <summary>
    /// Gets a value indicating that the operation's node holds nodes (its In and Out parameters), though it is a method node.
    /// </summary>
    public override bool IsFolder => true;

  /// <summary>
  /// Gets or sets the name of the node of a new item (an item that has its node is named by it).
  /// </summary>
  internal string? NodeName { get; set; }

  /// <inheritdoc/>
  protected override string EntityName => NodeName ?? Binding.Node?.Name ?? base.EntityName;

  /// <inheritdoc/>
  protected override bool HasEntityName => NodeName != null || base.HasEntityName;

}
