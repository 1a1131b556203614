using Codabix.EntityModel;

/// <summary>
/// Defines the parameters of an operation: each item is a node whose name is the parameter name and whose value is the parameter value.
/// </summary>
[CodabixEntity(KeyType = CodabixEntityKeyType.Name, Description = "Defines the input parameters of the operation.")]
internal class ExchangeEntity : CodabixEntityObjectCollection<ExchangeNodeEntity>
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

}

/// <summary>
/// Defines the output parameters of an operation, its return value and its result set.
/// </summary>
[CodabixEntity(KeyType = CodabixEntityKeyType.Name, Description = "Defines the output parameters of the operation.")]
internal sealed class OutParameters : CodabixEntityObjectCollection<ExchangeOperationNode>
{
}
