namespace Codabix.Common
{
    public enum DatabaseKind : int
    {
        Main = 0,

        History = 1,

        // Names under which callers use the same databases (the backup schema lists the main tables under Mssql
        // and the history table under MySql).
        Default = Main,
        Codabix = Main,
        Mssql = Main,
        MySql = History
    }
}
