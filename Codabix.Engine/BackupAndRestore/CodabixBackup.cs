namespace Codabix.BackupAndRestore;

using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Codabix.Common;
using Codabix.Configuration;
using Codabix.Engine;
using Codabix.Engine.Backup;
using Codabix.IO;
using Microsoft.Data.SqlClient;
using MySqlConnector;
using Lorvirix;

/// <summary>
/// Provides functions for creating backups from and restoring backups to databases of Codabix projects.
/// </summary>
public static partial class CodabixBackup
{
    /// <summary>
    /// The file extension of Codabix backup files (including leading full-stop).
    /// </summary>
    public const string FileExtension = ".cbx";

    // The engine's tables of the main database (with the MySQL sequence table) and of the history database (with its
    // schema marker), dropped before a restore into an existing server database.
    private static readonly string[] TableNames = SchemaRegistry.GetDefault().GetTableNames(DatabaseKind.Main).Append("btm_key").ToArray();

    private static readonly string[] AdditionalTableNames = SchemaRegistry.GetDefault().GetTableNames(DatabaseKind.History).Append("tHistorySchema").ToArray();

    /// <summary>
    /// Gets the default file name of a new backup of the project described by the specified <paramref name="projectSettings"/>.
    /// </summary>
    /// <param name="projectSettings">The settings of the project.</param>
    /// <returns>The default file name of a new backup of the project.</returns>
    public static string GetDefaultBackupFilename(CodabixProjectSettings projectSettings)
    {
        string projectName = string.Empty;
        if (!string.IsNullOrWhiteSpace(projectSettings.ProjectName))
            projectName = projectSettings.ProjectName + " ";

        return "Codabix-Backup " + projectName + DateTime.Now.ToString("yyyy-MM-dd HH-mm", CultureInfo.InvariantCulture) + CodabixBackup.FileExtension;
    }

    /// <summary>
    /// Creates a backup of the database of the Codabix project at the specified project directory and writes it to the file at the specified backup file path using the specified backup scan options. The resulting file will be deleted if the method fails in any way, even corruption.
    /// </summary>
    /// <param name="backupFilePath">The path of the file to which the backup will be written.</param>
    /// <param name="overwriteFile">Whether the file at the backup path will be overwritten in case it exists already.</param>
    /// <param name="scanOptions">The options for scanning the project.</param>
    /// <param name="projectDirectory">The path of the project directory.</param>
    /// <param name="projectSettings">The settings of the project.</param>
    /// <param name="checkCancelDelegate">A delegate that returns a flag indicating whether the backup creation should be canceled in which case a <see cref="CodabixBackupCanceledException"/> will be thrown; or null to disable canceling.</param>
    /// <param name="updateStatusDelegate">A delegate that accepts a textual description of what's being done; or null to disable status updates.</param>
    public static void CreateBackup(string backupFilePath, bool overwriteFile, CodabixBackupScanOptions scanOptions, string projectDirectory, CodabixProjectSettings projectSettings, Func<bool>? checkCancelDelegate = null, Action<string>? updateStatusDelegate = null)
    {
        Guard.DenyNull(backupFilePath, nameof(backupFilePath));

        bool backupWasCreated = false;
        try
        {
            CreateBackup(() =>
            {
                var backupFileStream = File.Open(backupFilePath, overwriteFile ? FileMode.Create : FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read | CodabixFileShares.Delete);
                backupWasCreated = true;
                return backupFileStream;
            }, scanOptions, projectDirectory, projectSettings, checkCancelDelegate, updateStatusDelegate);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            try
            {
                if (backupWasCreated)
                    File.Delete(backupFilePath);
            }
            catch (Exception delException) when (delException.CanCatch())
            {
            }

            throw;
        }
    }

    /// <summary>
    /// Creates a backup of the database of the Codabix project at the specified project directory and writes it to the file returned by the specified <paramref name="backupFileStreamCreator"/> using the specified backup scan options.
    /// </summary>
    /// <param name="backupFileStreamCreator">A function that will be called once when backup data is about to be written and that returns the file on which the data shall be written.</param>
    /// <param name="scanOptions">The options for scanning the project.</param>
    /// <param name="projectDirectory">The path of the project directory.</param>
    /// <param name="projectSettings">The settings of the project.</param>
    /// <param name="checkCancelDelegate">A delegate that returns a flag indicating whether the backup creation should be canceled in which case a <see cref="CodabixBackupCanceledException"/> will be thrown; or null to disable canceling.</param>
    /// <param name="updateStatusDelegate">A delegate that accepts a textual description of what's being done; or null to disable status updates.</param>
    public static void CreateBackup(Func<Stream> backupFileStreamCreator, CodabixBackupScanOptions scanOptions, string projectDirectory, CodabixProjectSettings projectSettings, Func<bool>? checkCancelDelegate = null, Action<string>? updateStatusDelegate = null)
    {
        Guard.DenyNull(backupFileStreamCreator, nameof(backupFileStreamCreator));

        var dbConnectionCreator = CodabixBackup.CreateDbConnectionCreator(false);
        var connectionProvider = new ConnectionProvider(projectDirectory, projectSettings, dbConnectionCreator);
        var sourceDataIterator = new ProjectMigrator(projectSettings, connectionProvider, new DirectoryInfo(projectDirectory));
        var targetDataIterator = new StreamSource(backupFileStreamCreator);
        CodabixBackup.CreateOrRestoreBackup(sourceDataIterator, targetDataIterator, scanOptions, checkCancelDelegate, updateStatusDelegate);
    }

    /// <summary>
    /// Restores the database of the Codabix project at the specified project directory from the backup at the specified file path using the specified backup scan options.
    /// </summary>
    /// <param name="backupFilePath">The path of the file from which the backup will be read.</param>
    /// <param name="scanOptions">The options for scanning the project.</param>
    /// <param name="projectDirectory">The path of the project directory.</param>
    /// <param name="projectSettings">The settings of the project.</param>
    /// <param name="checkCancelDelegate">A delegate that returns a flag indicating whether the backup restoration should be canceled in which case a <see cref="CodabixBackupCanceledException"/> will be thrown; or null to disable canceling.</param>
    /// <param name="updateStatusDelegate">A delegate that accepts a textual description of what's being done; or null to disable status updates.</param>
    /// <param name="databaseCreatedCallback">A callback action that will be invoked when the new database has been created but not yet filled, or null for no action.</param>
    public static void RestoreBackup(string backupFilePath, CodabixBackupScanOptions scanOptions, string projectDirectory, CodabixProjectSettings projectSettings, Func<bool>? checkCancelDelegate = null, Action<string>? updateStatusDelegate = null, Action? databaseCreatedCallback = null)
    {
        using var backupFileStream2 = File.Open(backupFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | CodabixFileShares.Delete);
        CodabixBackup.RestoreBackup(backupFileStream2, scanOptions, projectDirectory, projectSettings, checkCancelDelegate, updateStatusDelegate, databaseCreatedCallback);
    }

    /// <summary>
    /// Restores the database of the Codabix project at the specified project directory from the backup in the specifies stream using the specified backup scan options.
    /// </summary>
    /// <param name="backupFileStream">The stream from which the backup will be read.</param>
    /// <param name="scanOptions">The options for scanning the project.</param>
    /// <param name="projectDirectory">The path of the project directory.</param>
    /// <param name="projectSettings">The settings of the project.</param>
    /// <param name="checkCancelDelegate">A delegate that returns a flag indicating whether the backup restoration should be canceled in which case a <see cref="CodabixBackupCanceledException"/> will be thrown; or null to disable canceling.</param>
    /// <param name="updateStatusDelegate">A delegate that accepts a textual description of what's being done; or null to disable status updates.</param>
    /// <param name="databaseCreatedCallback">A callback action that will be invoked when the new database has been created but not yet filled, or null for no action.</param>
    public static void RestoreBackup(Stream backupFileStream, CodabixBackupScanOptions scanOptions, string projectDirectory, CodabixProjectSettings projectSettings, Func<bool>? checkCancelDelegate = null, Action<string>? updateStatusDelegate = null, Action? databaseCreatedCallback = null)
    {
        Guard.DenyNull(backupFileStream, nameof(backupFileStream));

        var sourceDataIterator = new StreamFilter(backupFileStream, null);

        var projectDirectoryInfo = new DirectoryInfo(projectDirectory);

        var dbConnectionCreator = CodabixBackup.CreateDbConnectionCreator(true);
        var targetDataIterator = new DatabaseSource(projectDirectory, projectSettings, dbConnectionCreator, () => CodabixEngine.CreateLockFile(projectDirectoryInfo.FullName), CodabixEngine.DisposeOfLockFile, databaseCreatedCallback);
        CodabixBackup.CreateOrRestoreBackup(sourceDataIterator, targetDataIterator, scanOptions, checkCancelDelegate, updateStatusDelegate);
    }

    /// <summary>
    /// Peeks into backup data from the specified stream and returns backup information while leaving the stream open. This is useful to quickly get information about the backup without actually creating or restoring it.
    /// </summary>
    /// <param name="backupFileStream">The stream from which the backup will be read.</param>
    /// <returns>A summary of the backup data's contents.</returns>
    public static CodabixBackupPeek PeekBackup(Stream backupFileStream)
    {
        Guard.DenyNull(backupFileStream, nameof(backupFileStream));

        var dataIterator = new StreamFilter(backupFileStream, null);

        CodabixBackupDataIndex? dataIndex = null;
        CodabixProjectSettings? projectSettings = null;
        foreach (var item in dataIterator.Scan(CodabixBackupScanOptions.MetadataOnly))
        {
            if (dataIndex == null)
            {
                switch (item)
                {
                    case DataIndexRecord rDataIndexItem:
                        dataIndex = rDataIndexItem.GetBackupIndex();
                        ProjectMigrator.RenewBackupSchemaVersion(dataIndex);
                        break;
                    default:
                        throw new InvalidOperationException("Not a backup file. Could not find data index.");
                }
            }
            else
            {
                switch (item)
                {
                    case ProjectSettingsRecord rProjectSettingsItem:
                        {
                            projectSettings = rProjectSettingsItem.GetProjectSettings();
                        }
                        break;
                    default:
                        continue;  // Not interested
                }
            }
        }

        return new CodabixBackupPeek(dataIndex, projectSettings);
    }

    /// <summary>
    /// Opens backup data at the specified path and returns backup information without leaving a connection open. This is useful to quickly get information about the backup without actually creating or restoring it.
    /// </summary>
    /// <param name="backupFilePath">The path of the file from which the backup will be read.</param>
    /// <returns>A summary of the backup data's contents.</returns>
    public static CodabixBackupPeek PeekBackup(string backupFilePath)
    {
        Guard.DenyNull(backupFilePath, nameof(backupFilePath));

        using var backupFileSteam2 = File.Open(backupFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | CodabixFileShares.Delete);

        return CodabixBackup.PeekBackup(backupFileSteam2);
    }

    /// <summary>
    /// Creates or restores a Codabix project's database by transferring the items of a source to a target.
    /// </summary>
    /// <param name="sourceDataIterator">The source from which data will be read.</param>
    /// <param name="targetDataIterator">The target to which data will be written.</param>
    /// <param name="scanOptions">The options for scanning the project.</param>
    /// <param name="checkCancelDelegate">A delegate that returns a flag indicating whether the backup creation or restoration should be canceled in which case a <see cref="CodabixBackupCanceledException"/> will be thrown; or null to disable canceling.</param>
    /// <param name="updateStatusDelegate">A delegate that accepts a textual description of what's being done; or null to disable status updates.</param>
    private static void CreateOrRestoreBackup(IBackupScanner sourceDataIterator, IBackupSinkFactory targetDataIterator, CodabixBackupScanOptions scanOptions, Func<bool>? checkCancelDelegate, Action<string>? updateStatusDelegate)
    {
        Guard.DenyNull(sourceDataIterator, nameof(sourceDataIterator));
        Guard.DenyNull(targetDataIterator, nameof(targetDataIterator));

        using var items = sourceDataIterator.Scan(scanOptions).GetEnumerator();

        IBackupSink? targetDataWriter = null;
        try
        {
            var buffer = new byte[81920];
            int rowCount = 0;
            CodabixBackupDataIndex? dataIndex = null;
            PathSource? pathSource = null;
            ScanSource? currentTable = null;

            void EndCurrentTable()
            {
                if (currentTable != null)
                {
                    targetDataWriter!.GetWriter()?.EndTable();
                    currentTable = null;
                }
            }

            while (items.MoveNext())
            {
                var item = items.Current;

                if (checkCancelDelegate != null && checkCancelDelegate())
                    throw new CodabixBackupCanceledException();

                if (targetDataWriter == null)
                    targetDataWriter = targetDataIterator.CreateSink(scanOptions);

                if (dataIndex == null)
                {
                    if (item is DataIndexRecord rDataIndexItem)
                    {
                        if (updateStatusDelegate != null)
                            updateStatusDelegate("Opening source database...");
                        dataIndex = rDataIndexItem.GetBackupIndex();
                        targetDataWriter.Write(dataIndex);
                    }
                    else
                    {
                        throw new InvalidOperationException("Not a backup file. Could not find data index.");
                    }

                    continue;
                }

                switch (item)
                {
                    case ProjectSettingsRecord rProjectSettingsItem:
                        targetDataWriter.Write(rProjectSettingsItem.GetProjectSettings(), rProjectSettingsItem.IsProjectCreation());
                        break;
                    case StreamProvider rStreamItem:
                        {
                            EndCurrentTable();
                            using var dataStream = rStreamItem.OpenDataStream();
                            using var targetStream = targetDataWriter.GetEntrySource()?.OpenEntryStream(rStreamItem.GetFilePath());
                            if (targetStream != null)
                                CodabixBackup.CopyData(dataStream, targetStream, buffer, rStreamItem.GetFilePath(), checkCancelDelegate, updateStatusDelegate);
                        }
                        break;
                    case StoreHandle rStoreItem:
                        if (updateStatusDelegate != null)
                            updateStatusDelegate("Preparing database...");
                        pathSource = rStoreItem.GetPathSource();
                        targetDataWriter.GetWriter()?.Write(pathSource);
                        break;
                    case ScanSource rTableItem:
                        EndCurrentTable();
                        rowCount = 0;
                        currentTable = rTableItem;
                        targetDataWriter.GetWriter()?.Write(currentTable.GetDescriptor());
                        break;
                    case ValueRow rRowItem:
                        rowCount++;
                        targetDataWriter.GetWriter()?.Write(rRowItem.GetValues());
                        if (rowCount % 10 == 0 && updateStatusDelegate != null)
                            updateStatusDelegate($"Table {currentTable!.GetDescriptor().GetName()}: {rowCount} rows");
                        break;
                    case DatabaseTarget rDatabaseItem:
                        EndCurrentTable();
                        targetDataWriter.GetWriter().Write(rDatabaseItem.GetDatabaseKind(), rDatabaseItem.GetName(), rDatabaseItem.GetId());
                        break;
                }
            }

            if (targetDataWriter != null)
            {
                EndCurrentTable();
                if (pathSource != null)
                    targetDataWriter.GetWriter()?.Flush();
                targetDataWriter.Complete();
            }
        }
        finally
        {
            targetDataWriter?.Dispose();
        }
    }

    private static void CopyData(Stream sourceStream, Stream targetStream, byte[] buffer, string[] filePath, Func<bool>? checkCancelDelegate, Action<string>? updateStatusDelegate)
    {
        string displayPath = string.Join("/", filePath);
        long totalBytes = 0;
        int bytesRead;
        while ((bytesRead = sourceStream.Read(buffer)) > 0)
        {
            if (checkCancelDelegate != null && checkCancelDelegate())
                throw new CodabixBackupCanceledException();

            totalBytes += bytesRead;
            long megabytes = totalBytes / 1048576L;
            if (updateStatusDelegate != null)
                updateStatusDelegate("Copying " + displayPath + (megabytes <= 0 ? string.Empty : $" ({megabytes} MB)"));

            targetStream.Write(buffer, 0, bytesRead);
        }
    }

    /// <summary>
    /// Creates a function that creates a database connection for a project.
    /// </summary>
    /// <param name="allowNonExistent">Whether the database is allowed not to exist yet.</param>
    /// <returns>A function that creates a database connection for a project.</returns>
    private static Func<string, CodabixProjectSettings, DatabaseKind, (DbConnection DbConnection, DatabaseDialect Dialect)> CreateDbConnectionCreator(bool allowNonExistent)
    {
        var dbConnectionCreator = new Func<string, CodabixProjectSettings, DatabaseKind, (DbConnection DbConnection, DatabaseDialect Dialect)>((projectDirectory, projectSettings, dbKind) =>
            CodabixBackup.CreateDbConnection(projectDirectory, projectSettings, dbKind, allowNonExistent));

        return dbConnectionCreator;
    }

    private static DbConnection OpenMySqlConnection(string context, int port, bool hasSsl, string user, string password, string databaseName, bool allowNonExistent)
    {
        if (databaseName == null)
            throw new InvalidOperationException("The database must be known in databases with named schemas.");

        var builder = new MySqlConnectionStringBuilder()
        {
            Server = context,
            Port = checked((uint)port),
            SslMode = hasSsl ? MySqlSslMode.VerifyFull : MySqlSslMode.None,
            UserID = user,
            Password = password,
            Pipelining = false,
            AllowPublicKeyRetrieval = true,
            GuidFormat = MySqlGuidFormat.None,
            NoBackslashEscapes = true,
            Pooling = false,
            DefaultCommandTimeout = 900,
            AllowUserVariables = true,
            ApplicationName = "Codabix",
        };
        if (!allowNonExistent)
            builder.Database = databaseName;

        var dbConnection = new MySqlConnection(builder.ToString());
        try
        {
            dbConnection.Open();

            using var dbCommand = dbConnection.CreateCommand();
            var dbDefaultCommandTimeout = (int)builder.DefaultCommandTimeout;
            Database.InitializeMySqlConnection(dbCommand, dbDefaultCommandTimeout);
            if (allowNonExistent && !Database.InitializeMySqlDatabase(dbCommand, databaseName, true, false).Item1)
            {
                var valueTableIds = Database.EnumeratePerNodeHistoryValueTables(dbCommand, null);
                string[] allTableNames = TableNames.Concat(AdditionalTableNames).Concat(valueTableIds.Select(rValueTableId => $@"{Database.HistoryValueTablePrefix}{rValueTableId}")).ToArray();

                dbCommand.CommandText = @"SET FOREIGN_KEY_CHECKS = 0;";
                dbCommand.ExecuteNonQuery();

                for (int i = 0; i < checked(allTableNames.Length + 1000 - 1) / 1000; i++)
                {
                    var part = allTableNames.Skip(i * 1000).Take(1000);
                    var tablesStmt = string.Join(@", ", part.Select(rTableName => $@"`{rTableName}`"));
                    dbCommand.CommandText = $@"DROP TABLE IF EXISTS {tablesStmt};";
                    dbCommand.ExecuteNonQuery();
                }

                dbCommand.CommandText = @"SET FOREIGN_KEY_CHECKS = 1;";
                dbCommand.ExecuteNonQuery();
            }
        }
        catch
        {
            dbConnection.Dispose();
            throw;
        }

        return dbConnection;
    }

    private static DbConnection OpenMsSqlConnection(string context, int? port, bool hasSsl, string user, string password, string databaseName, bool allowNonExistent)
    {
        if (databaseName == null)
            throw new InvalidOperationException("The database must be known in databases with named schemas.");

        var builder = Database.GetMsSqlConnectionStringBuilder(false, context, port, hasSsl, user, password, 900);
        if (!allowNonExistent)
            builder.InitialCatalog = databaseName;

        var dbConnection = new SqlConnection(builder.ToString());
        try
        {
            dbConnection.Open();

            using var dbCommand = dbConnection.CreateCommand();
            Database.InitializeMsSqlConnection(dbCommand);
            if (allowNonExistent && !Database.InitializeMsSqlDatabase(dbCommand, databaseName, true).Item1)
            {
                var tableNamesStmt = string.Join(", ", TableNames.Select((rTableName, rIndex) => "@table" + rIndex.ToInvariantString()));
                var additionalTableNamesStmt = string.Join(", ", AdditionalTableNames.Select((rTableName, rIndex) => "@additionalTable" + rIndex.ToInvariantString()));

                for (int i = 0; i < TableNames.Length; i++)
                    dbCommand.Parameters.AddWithValue("@table" + i.ToInvariantString(), TableNames[i]);
                for (int i = 0; i < AdditionalTableNames.Length; i++)
                    dbCommand.Parameters.AddWithValue("@additionalTable" + i.ToInvariantString(), AdditionalTableNames[i]);
                dbCommand.Parameters.AddWithValue("@schema", "dbo");

                dbCommand.CommandText = $@"DECLARE @sql nvarchar(max) = N'';
SELECT @sql = @sql + N'ALTER TABLE ' + QUOTENAME(s.name) + N'.' + QUOTENAME(t.name) + N' DROP CONSTRAINT ' + QUOTENAME(fk.name) + N';'
FROM sys.foreign_keys AS fk
INNER JOIN sys.tables AS t ON t.object_id = fk.parent_object_id
INNER JOIN sys.schemas AS s ON s.schema_id = t.schema_id
WHERE s.name = @schema AND (t.name IN ({tableNamesStmt}) OR t.name IN ({additionalTableNamesStmt}));
SELECT @sql = @sql + N'DROP TABLE ' + QUOTENAME(s.name) + N'.' + QUOTENAME(t.name) + N';'
FROM sys.tables AS t
INNER JOIN sys.schemas AS s ON s.schema_id = t.schema_id
WHERE s.name = @schema AND (t.name IN ({tableNamesStmt}) OR t.name IN ({additionalTableNamesStmt}));
EXEC sp_executesql @sql;";
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
        }
        catch
        {
            dbConnection.Dispose();
            throw;
        }

        return dbConnection;
    }

    private static DbConnection OpenSQLiteConnection(string context, bool allowNonExistent)
    {
        string fileName = context;

        int sqliteDefaultCommandTimeout = 900;
        var connection = Database.OpenSQLiteConnectionByFilename(fileName, allowNonExistent, sqliteDefaultCommandTimeout);

        return connection;
    }
}
