namespace Codabix.Configuration
{
    public enum CodabixDatabaseMode
    {
        SQLite = 0,
        MySQL = 1,
        MSSQL = 2,
    }
}
