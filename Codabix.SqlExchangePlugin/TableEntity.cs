/*
 * Models a database table entity holding settings, columns and column metadata, and hands database
 * work to the worker of the SQL exchange channel two levels up its parent chain. Browse and
 * ExecuteCommandAsync follow the same order: under a read lock on the bound service they read what
 * they need and find the channel, release the lock, and only then start the worker task. If there
 * is no bound service, no channel or no worker, no task exists, and both throw
 * InvalidOperationException.
 */
using Codabix;
using Codabix.EntityModel;
using System;
using System.Threading.Tasks;

/// <summary>
/// Specified a table of a database.
/// </summary>
[CodabixEntity, CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.Remove)]
[CodabixEntityWriteAccess(Exclude = CodabixNodePropertyAccess.Name | CodabixNodePropertyAccess.Value | CodabixNodePropertyAccess.TypePath)]
internal sealed partial class TableEntity : CodabixEntityObject
{
  private readonly BrowseCommand browseCommand;

  private ICodabixNodeService? boundService;

  private ICodabixNode? boundNode;

  /// <summary>
  /// Initializes a new instance of type <see cref="TableEntity"/>.
  /// </summary>
  /// <param name="id">The ID of the item.</param>
  public TableEntity(Guid id) : base(id)
  {
    // Each table gets its own command object, which keeps a reference back to this table.
    browseCommand = new BrowseCommand(this);
    ColumnsSet.Binding.Bound += _ColumnsSet_OnBound;
    ColumnsSet.Binding.Unbound += _ColumnsSet_OnUnbound;
  }

  /// <summary>
  /// The settings of this table.
  /// </summary>
  [CodabixEntity(Order = 10, Description = "Defines the different settings which apply to a table.")]
  [CodabixEntityType(typeof(TableSettings))]
  public TableSettings Settings => GetValue<TableSettings>(nameof(Settings), null);

  /// <summary>
  /// The columns of this table.
  /// </summary>
  [CodabixEntity(Order = 20)]
  public ColumnCollection Columns => GetValue<ColumnCollection>(nameof(Columns), null);

  /// <summary>
  /// The column meta data of this table.
  /// </summary>
  [CodabixEntity(Order = 30)]
  public ColumnCollection2 ColumnsSet => GetValue<ColumnCollection2>(nameof(ColumnsSet), null);

  /// <inheritdoc/>
  protected override CodabixEntityType EntityType
  {
    get
    {
      if (Binding is not { IsBound: true, Node: { } node })
        return base.EntityType;

      return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
    }
  }

  /// <summary>
  /// Updates the <see cref="ColumnsSet"/> with the columns which are retrieved via a database connection.
  /// </summary>
  [CodabixEntity(DisplayName = "Browse Columns", Order = 100)]
  public async Task Browse()
  {
    Task? browseTask = null;
    if (Binding.Service != null)
    {
      string? name, schemaName;
      long rowId;
      SqlExchangeChannel? channel;
      ICodabixNodeLock? @lock = null;
      try
      {
        // The lock covers only the reads of settings, node identifier and parent. It is disposed
        // in finally even if Load throws, so the slow worker call never runs while the lock is
        // held.
        @lock = await Binding.Service.LockReadAsync();
        Settings.Load();
        name = Settings.TableName;
        // An empty schema name is turned into null, so empty and unset both mean no schema.
        schemaName = string.IsNullOrEmpty(Settings.SchemaName) ? null : Settings.SchemaName;
        // The row ID is 0 when no table name is set or no node is bound; otherwise it is the
        // node's local identifier. For example, table name "T1" with local identifier 42 gives 42,
        // and a null name gives 0.
        rowId = name == null ? 0 : Binding.Node?.Identifier.Local ?? 0;
        channel = Parent.Parent as SqlExchangeChannel;
      }
      finally
      {
        @lock?.Dispose();
      }

      // The tuple pairs the table name with the optional schema; a missing channel or worker
      // leaves browseTask null.
      browseTask = channel?.Worker?.BrowseColumns(ChannelOperation.Browse, (name, schemaName), rowId);
    }

    if (browseTask == null)
      throw new InvalidOperationException();

    await browseTask;
  }

  private async Task ExecuteCommandAsync(CodabixNodeCommandContext context)
  {
    // The command context's Tag must carry a TableReference; null or any other type is rejected.
    var reference = context.Tag as TableReference;
    if (reference == null)
      throw new InvalidOperationException();

    Task? commandTask = null;
    if (Binding.Service != null)
    {
      SqlExchangeChannel? channel;
      ICodabixNodeLock? @lock = null;
      try
      {
        @lock = await Binding.Service.LockReadAsync();
        channel = Parent.Parent as SqlExchangeChannel;
      }
      finally
      {
        @lock?.Dispose();
      }

      // Table, schema, row ID and column path come from the reference, and the values to write
      // come from the command's input arguments.
      commandTask = channel?.Worker?.WriteRows((reference.GetTableName(), reference.GetSchemaName()), reference.GetRowId(), reference.GetColumnPath(), context.InputArguments);
    }

    if (commandTask == null)
      throw new InvalidOperationException();

    await commandTask;
  }

  /// <summary>
  /// Executes commands on behalf of a table.
  /// </summary>
  public sealed partial class BrowseCommand : ICodabixNodeAsyncCommand, ICodabixNodeCommand
  {
    private readonly TableEntity table;

    public BrowseCommand(TableEntity table)
    {
      this.table = table;
    }
  }

  private sealed partial class TableReference
  {
    private string tableName;
    private string schemaName;
    private long rowId;
    private string columnPath;
  }
}
