using Codabix.EntityModel;
using Codabix.EntityModel.Modules;

/// <summary>
/// Defines the settings of a table.
/// </summary>
internal sealed class TableSettings : CodabixModuleChannelSettings
{

  /// <summary>
  /// The name of the table to refer to.
  /// </summary>
  [CodabixEntity(Order = 0, DisplayName = "Table Name", Description = "The name of the table.", DefaultValue = "")]
  public string TableName
  {
    // The getter falls back to null while the declared default is an empty string. Browse zeroes
    // the row ID only for null.
    get => GetValue<string>(nameof(TableName), null);
    set => SetValue(nameof(TableName), value);
  }

  /// <summary>
  /// The name of the schema to refer to.
  /// </summary>
  [CodabixEntity(Order = 5, DisplayName = "Schema Name", Description = "The schema of the table (optional).", DefaultValue = "")]
  public string SchemaName
  {
    // Browse treats an empty schema name the same as no schema.
    get => GetValue<string>(nameof(SchemaName), null);
    set => SetValue(nameof(SchemaName), value);
  }

  /// <summary>
  /// The SQL expression to use for SELECT for reading a row from a table. May include WHERE and/or ORDER BY.
  /// </summary>
  [CodabixEntity(Order = 10, DisplayName = "Read SQL Expression", Description = "The SQL expression used for SELECT statements, which can contain a WHERE and an ORDER BY clause.", DefaultValue = "ORDER BY \"ID\" DESC")]
  public string ReadSqlExpression
  {
    // The default sorts on a column quoted as "ID", so it assumes the table has one.
    get => GetValue<string>(nameof(ReadSqlExpression), null);
    set => SetValue(nameof(ReadSqlExpression), value);
  }

  /// <summary>
  /// The SQL expression to use for INSERT or UPDATE for writing a row to a table.
  /// </summary>
  [CodabixEntity(Order = 20, DisplayName = "Write SQL Expression", Description = "If empty, data is appended with an INSERT statement; otherwise, contains the expression used for UPDATE statements.", DefaultValue = "")]
  public string WriteSqlExpression
  {
    // Per the description, an empty value means rows are appended with INSERT rather than updated.
    get => GetValue<string>(nameof(WriteSqlExpression), null);
    set => SetValue(nameof(WriteSqlExpression), value);
  }

  /// <summary>
  /// The SQL expression to use for DELETE to delete a row from a table.
  /// </summary>
  [CodabixEntity(Order = 30, DisplayName = "Delete SQL Expression", Description = "The SQL expression used for DELETE commands when executing the DeleteRows method.", DefaultValue = "WHERE 0=1")]
  public string DeleteSqlExpression
  {
    // The default condition 0=1 matches no row, so DeleteRows deletes nothing until this is
    // configured.
    get => GetValue<string>(nameof(DeleteSqlExpression), null);
    set => SetValue(nameof(DeleteSqlExpression), value);
  }
}
