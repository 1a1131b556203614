namespace Codabix.BackupAndRestore;

using System;
using System.Data.Common;
using System.IO;
using System.Text;
using Codabix.Common;
using Codabix.Configuration;

public static partial class CodabixBackup
{
    /// <summary>
    /// Opens a connection to the database <paramref name="dbKind"/> of the project at <paramref name="projectDirectory"/> with the
    /// settings <paramref name="projectSettings"/>. With <paramref name="allowNonExistent"/> (restoring) the database is made empty:
    /// it is created when missing, an SQLite file is replaced and the engine's tables of a server database are dropped.
    /// </summary>
    private static (DbConnection DbConnection, DatabaseDialect Dialect) CreateDbConnection(string projectDirectory, CodabixProjectSettings projectSettings, DatabaseKind dbKind, bool allowNonExistent)
    {
        string databaseName = dbKind == DatabaseKind.History && !string.IsNullOrEmpty(projectSettings.SqlHistoryDatabaseName)
            ? projectSettings.SqlHistoryDatabaseName
            : projectSettings.SqlDatabaseName;

        switch (projectSettings.DatabaseMode)
        {
            case CodabixDatabaseMode.MySQL:
                return (OpenMySqlConnection(projectSettings.SqlHostname, projectSettings.SqlPort is { } mySqlPort and not 0 ? mySqlPort : 3306, projectSettings.SqlUseSsl,
                    projectSettings.SqlUsername, projectSettings.SqlPassword, databaseName, allowNonExistent), DatabaseDialect.MySQL);

            case CodabixDatabaseMode.MSSQL:
                return (OpenMsSqlConnection(projectSettings.SqlHostname, projectSettings.SqlPort, projectSettings.SqlUseSsl,
                    projectSettings.SqlUsername, projectSettings.SqlPassword, databaseName, allowNonExistent), DatabaseDialect.MSSQL);

            default:
                string fileName = Database.GetSQLiteFilename(dbKind, projectDirectory);
                if (allowNonExistent)
                {
                    foreach (string suffix in new[] { string.Empty, "-journal", "-wal", "-shm" })
                    {
                        if (File.Exists(fileName + suffix))
                            File.Delete(fileName + suffix);
                    }
                }
                return (OpenSQLiteConnection(fileName, allowNonExistent), DatabaseDialect.SQLite);
        }
    }

    /// <summary>
    /// Creates the engine's tables of the database <paramref name="dbKind"/> in the empty database of <paramref name="command"/>
    /// with the schema script the engine ships (the one <c>Database.UpgradeProjectDatabases</c> runs for a new project).
    /// </summary>
    internal static void CreateDatabaseSchema(DbCommand command, DatabaseDialect dialect, DatabaseKind dbKind)
    {
        string scriptVariant = dialect switch
        {
            DatabaseDialect.MySQL => "MySql",
            DatabaseDialect.MSSQL => StringTable.GetString2(-1202384310),
            _ => StringTable.GetString2(-1202384449),
        };
        string resourceName = StringTable.GetString2(-1202384298) + scriptVariant + (dbKind == DatabaseKind.History ? StringTable.GetString2(-1202382465) : ".sql");

        string script;
        using (var reader = new StreamReader(Commons.GetEmbeddedResourceStream(resourceName), Encoding.UTF8))
            script = reader.ReadToEnd();

        command.CommandText = script;
        command.ExecuteNonQuery();
    }
}
