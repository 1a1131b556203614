using System;

/// <summary>
/// Marks a configuration object class (DbConfig) as a datasource of the configuration protocol.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
internal sealed class DatasourceAttribute : Attribute
{
    /// <summary>The prefix of the engine's table names (see StringTable.Database.cs).</summary>
    public const string TablePrefix = "t";

    /// <summary>The prefix of the engine's column names.</summary>
    public const string ColumnPrefix = "u";

    /// <summary>The id column of every table.</summary>
    public const string IdColumnName = "uIndex";

    /// <param name="tableName">The table that holds the records, or null when the records do not live in the database.</param>
    /// <param name="name">The name of the datasource in the protocol.</param>
    public DatasourceAttribute(string tableName, string name)
    {
        TableName = tableName;
        Name = name;
    }

    public string TableName { get; }

    public string Name { get; }

    /// <summary>The records hold data that only users with configuration rights may see.</summary>
    public bool IsConfidential { get; set; }

    public bool IgnoreSecurityRestrictions { get; set; }

    /// <summary>An SQL condition that the records shown and changed through the configuration must meet (null: all).</summary>
    public string NullResolutionExpression { get; set; }

    public bool CanCreateIndex { get; set; }

    public bool IsSystem { get; set; }

    public bool IsCustom { get; set; }

    /// <summary>The engine table of a configuration table name ("User" -> "tUser").</summary>
    public static string GetTableName(string name) => TablePrefix + name;

    /// <summary>The engine column of a configuration field name ("FirstName" -> "uFirstName").</summary>
    public static string GetColumnName(string fieldName) => ColumnPrefix + fieldName;
}
