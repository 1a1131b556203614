/// <summary>
/// The SQL dialect of a project database connection (the same order as <see cref="Codabix.Configuration.CodabixDatabaseMode"/>).
/// </summary>
public enum DatabaseDialect
{
    SQLite = 0,

    MySQL = 1,

    MSSQL = 2
}
