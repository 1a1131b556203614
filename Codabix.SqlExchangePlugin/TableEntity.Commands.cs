using Codabix;
using System;
using System.Threading.Tasks;

internal sealed partial class TableEntity
{
  /// <summary>
  /// Gets or sets the name of the node of a new item (an item that has its node is named by it).
  /// </summary>
  internal string? NodeName { get; set; }

  /// <inheritdoc/>
  protected override string EntityName => NodeName ?? Binding.Node?.Name ?? base.EntityName;

  /// <inheritdoc/>
  protected override bool HasEntityName => NodeName != null || base.HasEntityName;

  // the column set's node takes the command that writes a row (its input arguments by column name)
  private void _ColumnsSet_OnBound(object? sender, EventArgs e)
  {
    boundService = Binding.Service?.NodeService;
    boundNode = ColumnsSet.Binding.Node;
    boundNode?.RegisterCommand(browseCommand);
  }

  private void _ColumnsSet_OnUnbound(object? sender, EventArgs e)
  {
    boundNode?.UnregisterCommand(browseCommand);
    boundNode = null;
    boundService = null;
  }

  public sealed partial class BrowseCommand
  {
    public Task ExecuteAsync(CodabixNodeCommandContext context)
    {
      context.Tag = new TableReference(table.Settings.TableName, table.Settings.SchemaName, table.Binding.Node?.Identifier.Local ?? 0, context.Node.Name);
      return table.ExecuteCommandAsync(context);
    }
  }

  private sealed partial class TableReference
  {
    public TableReference(string tableName, string schemaName, long rowId, string columnPath)
    {
      this.tableName = tableName;
      this.schemaName = schemaName;
      this.rowId = rowId;
      this.columnPath = columnPath;
    }

    public string GetTableName() => tableName;

    public string? GetSchemaName() => string.IsNullOrEmpty(schemaName) ? null : schemaName;

    public long GetRowId() => rowId;

    public string GetColumnPath() => columnPath;
  }
}
