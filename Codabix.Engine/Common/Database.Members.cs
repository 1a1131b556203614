using Codabix.Configuration;
using Codabix.Security;
using System.Data.Common;
using System.Data.SQLite;

namespace Codabix.Common;

public static partial class Database
{
    /// <summary>
    /// The prefix of the history value tables in <see cref="CodabixHistoryValueMode.TablePerNode"/> mode (followed by the node id).
    /// </summary>
    public const string HistoryValueTablePrefix = PerNodeHistoryValueTablePrefix;

    /// <inheritdoc cref="HistoryValueTablePrefix"/>
    public const string NodeHistoryValuesTableName = PerNodeHistoryValueTablePrefix;

    /// <summary>
    /// The prefix put before <see cref="ManagedVariablesTableName"/> (the tables live in the connection's own database).
    /// </summary>
    public const string EngineComputerDatabasePrefix = "";

    /// <summary>
    /// The table of named integer values of the engine; it holds the database schema version.
    /// </summary>
    public const string ManagedVariablesTableName = "tManagedVariable";

    /// <summary>
    /// The key column of <see cref="ManagedVariablesTableName"/>.
    /// </summary>
    public const string ManagedVariableListItemIdFieldName = "uName";

    /// <summary>
    /// The ascending id column of every table (primary key).
    /// </summary>
    public const string TableSequenceFieldName = "uIndex";

    /// <summary>
    /// Creates and opens a connection to the SQLite database file <paramref name="filename"/>.
    /// </summary>
    /// <param name="filename">The database file.</param>
    /// <param name="createIfMissing">Whether a missing file is created (otherwise opening fails).</param>
    /// <param name="defaultTimeoutSeconds">The command timeout (also the time to wait for a locked database), or null for the default.</param>
    public static DbConnection OpenSQLiteConnectionByFilename(string filename, bool createIfMissing, int? defaultTimeoutSeconds)
    {
        var conn = CreateSQLiteConnection(filename, createIfMissing);
        try
        {
            if (defaultTimeoutSeconds is { } timeout)
            {
                conn.DefaultTimeout = timeout;
                conn.BusyTimeout = checked(timeout * 1000);
            }
            conn.Open();
        }
        catch
        {
            conn.Dispose();
            throw;
        }

        return conn;
    }

    /// <summary>
    /// Loads the database's security keys (id <see cref="PasswordSecurityKeyID"/>: the password key,
    /// id <see cref="SigningSecurityKeyID"/>: the signing key), creating and storing each one that is missing or unreadable.
    /// </summary>
    /// <param name="command">A command on the main database (with its transaction), or null to open a connection.</param>
    public static (CodabixPasswordSecurity PasswordSecurity, CodabixSigning Signing) LoadSecurityKeys(DbCommand? command)
    {
        var passwordSecurity = LoadOrCreateSecurityKey(
            PasswordSecurityKeyID,
            static data => CodabixPasswordSecurity.LoadFromString(data)!,
            static () =>
            {
                var key = new CodabixPasswordSecurity(true);
                return (key, key.SaveToString());
            },
            command);

        var signing = LoadOrCreateSecurityKey(
            SigningSecurityKeyID,
            static data => CodabixSigning.LoadFromString(data),
            static () =>
            {
                var key = new CodabixSigning();
                return (key, key.SaveToString());
            },
            command);

        return (passwordSecurity, signing);
    }

    // The migrations of the schema versions before 54 (the version the engine ships, see StringTable.Database.cs):
    // the older schemas are not part of the checkout, so such a database cannot be migrated by this build.
    private static void MigrateToVersion47(DbCommand mainCommand, DbCommand historyCommand)
        => throw new NotSupportedException(
            "The project database has a schema version older than 47; this Codabix build cannot upgrade it (the older schemas are not known to it).");

    private static void MigrateToVersion50(DbCommand mainCommand, DbCommand historyCommand)
        => throw new NotSupportedException(
            "The project database has a schema version older than 50; this Codabix build cannot upgrade it (the older schemas are not known to it).");
}
