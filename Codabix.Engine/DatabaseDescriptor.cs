/*
 * Holds a database kind, name and column definitions given at construction and returns them
 * unchanged through getters.
 */
using System.Collections.Generic;
using Codabix.Common;

internal sealed class DatabaseDescriptor
{
    private readonly DatabaseKind databaseKind;
    private readonly string name;
    /// <summary>
    /// Stores the list reference passed in, not a copy.
    /// </summary>
    private readonly IReadOnlyList<ColumnDefinition> columns;

    public DatabaseDescriptor(DatabaseKind databaseKind, string name, IReadOnlyList<ColumnDefinition> columns)
    {
        this.databaseKind = databaseKind;
        this.name = name;
        this.columns = columns;
    }

    public DatabaseKind GetDatabaseKind() => databaseKind;

    public string GetName() => name;

    public IReadOnlyList<ColumnDefinition> GetColumns() => columns;
}
