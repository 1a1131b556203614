namespace Codabix.Configuration
{
    public enum CodabixDatabaseMode
    {
        SQLite = 0,
        MySQL = 1,
        MSSQL = 2,

        // Names under which the engine uses the same modes.
        LocalSqlite = SQLite,
        MySql = MySQL,
        Mssql = MSSQL,
    }
}
