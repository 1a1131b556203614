/*
 * Declares a column entity whose Path is kept in the entity model's value store under its property
 * name, and whose reported entity type follows its bound node when there is one.
 */
using Codabix;
using Codabix.EntityModel;

/// <summary>
/// Specifies a column of a table.
/// </summary>
[CodabixEntity, CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.All & ~CodabixNodeOperationAccess.Add & ~CodabixNodeOperationAccess.Move & ~CodabixNodeOperationAccess.Rename & ~CodabixNodeOperationAccess.Duplicate)]
[CodabixEntityWriteAccess(Exclude = CodabixNodePropertyAccess.Name | CodabixNodePropertyAccess.TypePath)]
internal sealed class ColumnEntity : ColumnCollection
{

  /// <summary>
  /// The path of the column.
  /// </summary>
  [CodabixEntity]
  public string Path
  {
    get => GetValue<string>(nameof(Path), default);
    set => SetValue(nameof(Path), value);
  }

  /// <inheritdoc/>
  protected override CodabixEntityType EntityType
  {
    get
    {
      // If the entity is unbound, or bound without a node, it falls back to the declared type;
      // otherwise the type is built from the node's type, path type and value type.
      if (Binding is not { IsBound: true, Node: { } node })
        return base.EntityType;

      return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
    }
  }
}
