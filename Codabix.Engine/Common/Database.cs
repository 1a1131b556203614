using Codabix.Configuration;
using Codabix.Engine;
using Codabix.Security;
using MySqlConnector;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using Microsoft.Data.SqlClient;
using Lorvirix;

namespace Codabix.Common;

public static partial class Database
{
    /// <summary>
    /// Fixed ids for security-key rows; LoadOrCreateSecurityKey takes such an id, writes it into
    /// its query as an invariant integer and reads or creates the row with it.
    /// </summary>
    public const int PasswordSecurityKeyID = 1;

    public const int SigningSecurityKeyID = 2;

    /// <summary>
    /// Same value as the literal uIndex = 1 in the query of GetAdminLoginPasswordVerification.
    /// </summary>
    public const long SystemUserId = 1;

    /// <summary>
    /// File names inside the project directory; GetSQLiteFilename picks the history name only for
    /// DatabaseKind.History and this main name for every other kind.
    /// </summary>
    public const string SqliteFilename = "codabixdb.db";

    public const string SqliteHistoryFilename = "codabixhistorydb.db";

    /// <summary>
    /// Per-node history value tables are named with a prefix followed by the node id.
    /// </summary>
    public const string PerNodeHistoryValueTablePrefix = "NodeHistoryValue_";

    public const string DbWasCreatedWithNewerCodabixVersionMessage =
        "The selected project was created with a newer version of Codabix. Please upgrade to the latest version.";

    /// <summary>
    /// CreateEngineDatabaseUpgradeRequiredException fills the {0} slot with either an empty string
    /// or a phrase built from upgradeMessages.
    /// </summary>
    public const string DbWasCreatedWithOlderCodabixVersionFormatString =
        "The selected project was created with an older Codabix version{0}. Before it can be used with the current version, it needs to be upgraded by running Codabix in user mode.";

    /// <summary>
    /// Serializes OpenDbConnections, so each group of connections requested together is opened in
    /// one uninterrupted run.
    /// </summary>
    private static readonly object syncLock = new();

    /// <summary>
    /// Lowest server versions accepted by ParseServerVersion, which uses the MariaDB minimum when
    /// the version string carries the MariaDB marker and the MySQL one otherwise. Versions compare
    /// component by component, so 8.0.10 is rejected and 8.0.11 passes.
    /// </summary>
    private static readonly Version minimumMySqlVersion =
        new(8, 0, 11);

    private static readonly Version minimumMariaDbVersion =
        new(10, 3, 0);

    /// <summary>
    /// Filled once by the static constructor with twelve scripts and only read afterwards;
    /// ExecuteSchemaScript looks scripts up by nodeId.HasValue, the provider of the command and the
    /// create flag.
    /// </summary>
    private static readonly Dictionary<(bool HasNodeId, CodabixDatabaseMode DatabaseMode, bool Create), string> schemaScriptCache;

    /// <summary>
    /// Maps a stored schema version to a product name and an optional last-upgrade text for the
    /// upgrade-required message. Versions without an entry, such as 46 or 54, produce the message
    /// without that phrase.
    /// </summary>
    private static readonly IReadOnlyDictionary<long, (string ProductName, string? LastUpgradeVersion)> upgradeMessages =
        new Dictionary<long, (string, string?)>
        {
            [53] = ("Codabix 1.5.0 CodabixDataServer", StringTable.GetString2(-1202374645)),
            [52] = ("Codabix 1.2.0 CodabixDataServer", StringTable.GetString2(-1202374611)),
            [51] = ("Codabix 1.1.0 CodabixDataServer", StringTable.GetString2(-1202374437)),
            [50] = ("Codabix 0.10.12 CodabixDataServer", StringTable.GetString2(-1202374401)),
            [49] = ("Codabix 0.9.8 CodabixDataServer", StringTable.GetString2(-1202374505)),
            [48] = ("Codabix 0.9.6 CodabixDataServer", StringTable.GetString2(-1202374471)),
            [47] = ("Codabix 0.9.5 CodabixService", null),
            [45] = ("Codabix 0.9.1 CodabixDataServer", StringTable.GetString2(-1202374285)),
        };

    /// <summary>
    /// Upgrade chain applied by UpgradeProjectDatabases to every step whose TargetVersion is above
    /// the stored version. A sorted copy is used, so list order here does not decide run order, and
    /// the largest TargetVersion is the newest stored version that is accepted.
    /// </summary>
    private static readonly IReadOnlyList<UpgradeStep> upgradeSteps = new List<UpgradeStep>
    {
        new UpgradeStep
        {
            // The SQL that runs depends on the provider. MySQL runs UpgradeSql, SQLite runs
            // FallbackSql when it is not null and UpgradeSql otherwise, and SQL Server runs only
            // ExtraStatements. For step 50, FallbackSql is an empty string rather than null, so
            // SQLite keeps it, skips it as empty and runs only MigrateToVersion50. Steps 51, 52
            // and 54 carry nothing and only advance the stored version.
            TargetVersion = 46,
            UpgradeSql = StringTable.GetString2(-1202374274),
            ExtraStatements = new[] { StringTable.GetString2(-1202373911), StringTable.GetString2(-1202373976), StringTable.GetString2(-1202373846) },
            FallbackSql = StringTable.GetString2(-1202373549)
        },
        new UpgradeStep { TargetVersion = 47, MigrationAction = MigrateToVersion47 },
        new UpgradeStep
        {
            TargetVersion = 48,
            UpgradeSql = StringTable.GetString2(-1202373364),
            ExtraStatements = new[] { StringTable.GetString2(-1202373004), StringTable.GetString2(-1202373067), StringTable.GetString2(-1202372962) },
            FallbackSql = StringTable.GetString2(-1202372780)
        },
        new UpgradeStep
        {
            TargetVersion = 49,
            UpgradeSql = StringTable.GetString2(-1202372679),
            ExtraStatements = new[] { StringTable.GetString2(-1202388643) },
            FallbackSql = StringTable.GetString2(-1202372679)
        },
        new UpgradeStep
        {
            TargetVersion = 50,
            UpgradeSql = StringTable.GetString2(-1202388449),
            ExtraStatements = new[] { StringTable.GetString2(-1202388237) },
            FallbackSql = string.Empty,
            MigrationAction = MigrateToVersion50
        },
        new UpgradeStep { TargetVersion = 51 },
        new UpgradeStep { TargetVersion = 52 },
        new UpgradeStep
        {
            TargetVersion = 53,
            UpgradeSql = StringTable.GetString2(-1202388292),
            ExtraStatements = new[] { StringTable.GetString2(-1202387998), StringTable.GetString2(-1202388059) },
            FallbackSql = StringTable.GetString2(-1202387869)
        },
        new UpgradeStep { TargetVersion = 54 },
    };

    /// <summary>
    /// Runs once before any member is used: it sets the SQLite switch and loads all twelve script
    /// variants (two node-id variants, three providers, create or not) from embedded resources. Any
    /// failure here fails the type initializer, and every later access to Database then throws
    /// TypeInitializationException.
    /// </summary>
    static Database()
    {
        // Set here so the switch is in place before any SQLite connection can be created through
        // this class.
        AppContext.SetSwitch("System.Data.SQLite.UseLegacyInterfaceImplementation", true);

        schemaScriptCache = new Dictionary<(bool HasNodeId, CodabixDatabaseMode DatabaseMode, bool Create), string>();
        // variantIndex 0 loads the V1 scripts and stores them under HasNodeId false; 1 loads V2
        // under HasNodeId true. ExecuteSchemaScript therefore uses V2 whenever it is given a node
        // id.
        for (var variantIndex = 0; variantIndex < 2; variantIndex++)
        {
            var variantName = variantIndex == 0 ? "V1" : "V2";
            for (var modeIndex = 0; modeIndex < 3; modeIndex++)
            {
                // modeIndex selects the provider twice, here for the cache key and again for the
                // name segment of the resource. Both mappings must list providers in the same
                // order, or a script would be cached under the wrong provider.
                var databaseMode = modeIndex switch
                {
                    0 => CodabixDatabaseMode.LocalSqlite,
                    1 => CodabixDatabaseMode.MySql,
                    _ => CodabixDatabaseMode.Mssql
                };
                for (var createIndex = 0; createIndex < 2; createIndex++)
                {
                    // createIndex 0 is the create variant; the resource name inserts one of two
                    // fixed segments depending on it.
                    var create = createIndex == 0;
                    var resourceName =
                        $"{StringTable.GetString2(-1202387644)}{variantName}{StringTable.GetString2(-1202387605)}{(create ? StringTable.GetString2(-1202387588) : StringTable.GetString2(-1202387597))}{StringTable.GetString2(-1202387605)}{(modeIndex == 0 ? "LocalSqlite" : modeIndex == 1 ? "MySql" : "Mssql")}.sql";
                    using var reader = new StreamReader(Commons.GetEmbeddedResourceStream(StringTable.GetString2(-1202387692) + resourceName));
                    schemaScriptCache[(variantIndex != 0, databaseMode, create)] = reader.ReadToEnd();
                }
            }
        }
    }

    /// <summary>
    /// Example: kind History with directory D yields D joined with codabixhistorydb.db; Main yields
    /// D joined with codabixdb.db.
    /// </summary>
    public static string GetSQLiteFilename(DatabaseKind kind, string dataDirectoryPath)
        => Path.Combine(dataDirectoryPath, kind == DatabaseKind.History ? SqliteHistoryFilename : SqliteFilename);

    public enum IdentifierQuoteChar
    {
        Default = 0,
        Backtick = 1
    }

    /// <summary>
    /// Returns the identifier string enclosed in a character quote pair.<para/>
    /// Quote characters within the identifier are doubled and null characters are replaced.
    /// </summary>
    public static string QuoteIdentifier(string identifier, IdentifierQuoteChar quoteChar = IdentifierQuoteChar.Default)
    {
        identifier.DenyNull();

        // Doubling the quote character lets the server read it as part of the name instead of the
        // end of the identifier. For example, a"b becomes "a""b", and with Backtick x`y becomes
        // `x``y`. Any other enum value throws ArgumentOutOfRangeException.
        return quoteChar switch
        {
            IdentifierQuoteChar.Default => '"' + identifier.Replace(@"""", @"""""").Replace('\0', '\uFFFD') + '"',
            IdentifierQuoteChar.Backtick => '`' + identifier.Replace(@"`", @"``").Replace('\0', '\uFFFD') + '`',
            _ => throw new ArgumentOutOfRangeException(nameof(quoteChar))
        };
    }

    /// <summary>
    /// Runs one session statement built from fixed fragments that ends with the timeout in seconds
    /// in invariant format, so 3600 is written as 3600 regardless of culture. OpenDbConnection
    /// calls it on every MySQL connection before any database setup.
    /// </summary>
    public static void InitializeMySqlConnection(DbCommand cmd, int commandTimeoutSeconds)
    {
        cmd.CommandText =
            $"{StringTable.GetString2(-1202387243)}{StringTable.GetString2(-1202387123)}{StringTable.GetString2(-1202387084)}{StringTable.GetString2(-1202387158)}{commandTimeoutSeconds.ToInvariantString()};";
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Every step runs through the same cmd, so CommandText is overwritten at each step and the
    /// session is left using the schema. Returns whether the schema was created here, the parsed
    /// server version and whether it is MariaDB.
    /// </summary>
    public static (bool NewDatabaseObjectCreated, Version ServerVersion, bool IsMariaDbServerVersion) InitializeMySqlDatabase(DbCommand cmd,
        string schemaName, bool createIfMissing = false, bool logWarnings = false)
    {
        Version serverVersion;
        // Quoted once and reused in every statement below. The version check that follows throws
        // through ParseServerVersion before anything on the server is changed.
        var quotedSchemaName = QuoteIdentifier(schemaName);

        /* Check Server Version */
        cmd.CommandText = "SELECT VERSION();";
        (serverVersion, var isMariaDbServerVersion) = ParseServerVersion((string) cmd.ExecuteScalar()!);

        /* Configure max_allowed_packet length */
        cmd.CommandText = $"SET SESSION max_allowed_packet={(1_024 * 1_024 * 1_024).ToInvariantString()};";
        // The packet size is 1,024 × 1,024 × 1,024 = 1,073,741,824 bytes. Failing to set it is not
        // fatal: the MySqlException is swallowed and only logged when logWarnings is true, and the
        // session keeps the server's value.
        try
        {
            cmd.ExecuteNonQuery();
        }
        catch (MySqlException ex)
        {
            if (logWarnings)
            {
                CodabixRuntimeLog.LogWarning($"{StringTable.GetString2(-1202387047)}{StringTable.GetString2(-1202387032)}{StringTable.GetString2(-1202387010)}{StringTable.GetString2(-1202386839)}{StringTable.GetString2(-1202386903)}{System.Environment.NewLine}" +
                                             $"{StringTable.GetString2(-1202386715)}{ex.Message}");
            }
        }

        /* Test if database exists */
        cmd.CommandText = $"USE {quotedSchemaName};";
        var newDbCreated = false;
        // Creation happens only for error 1049 with createIfMissing set. Any other failure, or
        // 1049 without createIfMissing, propagates to the caller.
        try
        {
            cmd.ExecuteNonQuery();
        }
        catch (MySqlException ex) when (createIfMissing && ex.Number == 1049)
        {
            /* Database does not exist; create it and switch to it */
            cmd.CommandText = $"{StringTable.GetString2(-1202386690)}{quotedSchemaName}{StringTable.GetString2(-1202386795)}USE {quotedSchemaName};";
            cmd.ExecuteNonQuery();
            newDbCreated = true;
        }

        /* Ensure that utf8mb4 is the database's default character set */
        cmd.CommandText = "SHOW VARIABLES LIKE 'character_set_database'";
        string databaseCharset;
        // SHOW VARIABLES returns name and value columns, so column 1 holds the charset name.
        using (var reader = cmd.ExecuteReader())
        {
            reader.Read();
            databaseCharset = reader.GetString(1);
        }

        // The comparison ignores case, so UTF8MB4 counts as a match. Any other charset triggers an
        // ALTER that changes the schema default, which applies to tables created afterwards.
        if (!string.Equals(databaseCharset, "utf8mb4", StringComparison.OrdinalIgnoreCase))
        {
            cmd.CommandText = $"{StringTable.GetString2(-1202386605)}{quotedSchemaName}{StringTable.GetString2(-1202386585)}{"utf8mb4"};";
            cmd.ExecuteNonQuery();
        }
        return (newDbCreated, serverVersion, isMariaDbServerVersion);
    }

    /// <summary>
    /// Fixed session options applied to every SQL Server connection that OpenDbConnection opens.
    /// DATEFIRST 1 makes Monday day 1, DATEFORMAT ymd fixes how date strings parse, and
    /// LOCK_TIMEOUT -1 waits for locks without a limit. XACT_ABORT ON rolls back the whole
    /// transaction on a run-time error, and QUOTED_IDENTIFIER ON makes double quotes delimit
    /// identifiers, as QuoteIdentifier produces them.
    /// </summary>
    public static void InitializeMsSqlConnection(DbCommand cmd)
    {
        cmd.CommandText =
            "SET DATEFIRST 1; SET DATEFORMAT ymd; SET ROWCOUNT 0; SET DEADLOCK_PRIORITY LOW; SET LOCK_TIMEOUT -1; SET ANSI_DEFAULTS OFF; SET ANSI_NULLS OFF; SET ANSI_PADDING OFF; SET ANSI_WARNINGS ON; SET ARITHIGNORE OFF; SET ARITHABORT ON; SET NOCOUNT OFF; SET SHOWPLAN_XML OFF; SET SHOWPLAN_TEXT OFF; SET STATISTICS XML OFF; SET NUMERIC_ROUNDABORT OFF; SET XACT_ABORT ON; SET QUOTED_IDENTIFIER ON;";
        var rowsAffected = cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Runs on a connection opened without an initial catalog and reuses one cmd for all steps.
    /// Returns whether the database was created and the raw product version string.
    /// </summary>
    public static (bool NewDatabaseObjectCreated, string ProductVersion) InitializeMsSqlDatabase(DbCommand cmd,
        string databaseName, bool createIfMissing = false)
    {
        var quotedDatabaseName = QuoteIdentifier(databaseName);

        /* Check Server version */
        cmd.CommandText = "SELECT SERVERPROPERTY('ProductVersion') AS ProductVersion;";
        var productVersion = (string) cmd.ExecuteScalar()!;
        // Only the major part is compared: "15.0.2000.5" gives 15 and passes, while "11.0.7001.0"
        // gives 11 and throws. A non-numeric first part makes int.Parse throw FormatException.
        if (int.Parse(productVersion.Split('.')[0], CultureInfo.InvariantCulture) < 12)
        {
            throw new InvalidOperationException($"{StringTable.GetString2(-1202386550)}{12}{StringTable.GetString2(-1202386516)}{StringTable.GetString2(-1202386365)}{productVersion}{StringTable.GetString2(-1202379972)}");
        }

        /* Test if database exists */
        var newDbCreated = false;
        var sql = $"USE {quotedDatabaseName};";
        cmd.CommandText = sql;
        // Only error 911 with createIfMissing leads to creation; any other error, or 911 without
        // the flag, propagates unchanged.
        try
        {
            cmd.ExecuteNonQuery();
        }
        catch (SqlException ex) when (createIfMissing && ex.Number == 911)
        {
            /* Database does not exist; try to create it */
            cmd.CommandText =
                $"{StringTable.GetString2(-1202386323)}{quotedDatabaseName}{StringTable.GetString2(-1202386430)}{quotedDatabaseName}{StringTable.GetString2(-1202386406)}";
            cmd.ExecuteNonQuery();
            newDbCreated = true;
            /* retry USE query */
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        /* Check compatibility level and statistics setting */
        cmd.CommandText = StringTable.GetString2(-1202386378);
        // The name is sent as a parameter rather than quoted into the text. Parameters.Clear
        // afterwards stops it from being sent with the ALTER statements that reuse cmd.
        cmd.AddParameterExt(StringTable.GetString2(-1202386268), databaseName);
        int compatibilityLevel;
        bool isAutoCreateStatistics;
        using (var reader = cmd.ExecuteReader())
        {
            reader.Read();
            // Convert.ToInt32 accepts whichever numeric type the provider returns for these
            // columns; any nonzero second column counts as enabled.
            compatibilityLevel = Convert.ToInt32(reader.GetValue(0));
            isAutoCreateStatistics = Convert.ToInt32(reader.GetValue(1)) != 0;
        }
        cmd.Parameters.Clear();
        // Raised to 120 only when lower, so a database already at 130 keeps its level.
        if (compatibilityLevel < 120)
        {
            cmd.CommandText = $"ALTER DATABASE {quotedDatabaseName}{StringTable.GetString2(-1202386104)}{StringTable.GetString2(-1202386096)}{120.ToInvariantString()};";
            cmd.ExecuteNonQuery();
        }
        if (!isAutoCreateStatistics)
        {
            cmd.CommandText = $"ALTER DATABASE {quotedDatabaseName} SET AUTO_CREATE_STATISTICS ON;";
            cmd.ExecuteNonQuery();
        }

        return (newDbCreated, productVersion);
    }

    /// <summary>
    /// Gets the admin user's password verification mechanism against the stored credentials within the database.
    /// </summary>
    /// <param name="passwordSalt">The stored password salt of the admin user.</param>
    /// <param name="passwordHash">The stored password hash of the admin user.</param>
    public static Func<string, bool> GetAdminLoginPasswordVerification(out byte[] passwordSalt, out byte[] passwordHash)
    {
        // The connection is disposed on return. The returned delegate needs no database access
        // because it only compares against the bytes read here.
        using var conn = OpenDbConnection(DatabaseKind.Main);
        using var cmd = conn.CreateCommand();

        cmd.SetCommandTextExt("SELECT uLoginSalt, uLoginPassword FROM tUser WHERE uIndex = 1");
        using var reader = cmd.ExecuteReader();
        if (!reader.Read())
        {
            throw new InvalidOperationException("Required database entry for DataServer user does not exist.");
        }

        var @byte = reader.GetBytesExt("uLoginSalt");
        var bytes = reader.GetBytesExt("uLoginPassword");
        // The out parameters and the delegate share the same two array instances, so a caller that
        // modifies passwordSalt or passwordHash changes what later calls of the delegate verify.
        passwordSalt = @byte;
        passwordHash = bytes;

        return password => CodabixPasswordSecurity.VerifySaltedPasswordHash(password, @byte, bytes);
    }

    /// <summary>
    /// Builds the connection string but does not connect; OpenDbConnection then adds the catalog,
    /// pool limits and connect timeout. Encryption is Mandatory with useSsl and Optional otherwise,
    /// and integrated security is off, so the username and password given here are used to log in.
    /// </summary>
    public static SqlConnectionStringBuilder GetMsSqlConnectionStringBuilder(bool usePooling, string hostname,
        int? port, bool useSsl, string username, string password, int commandTimeout)
    {
        var gatewayHostname = hostname;

        // A null or 0 port leaves the bare hostname. For example, host db1 with port 1433 becomes
        // a fixed prefix followed by db1,1433, the host,port form that SqlClient reads as an
        // explicit TCP port.
        if (port is { } someValue && someValue != 0)
        {
            gatewayHostname = $"{StringTable.GetString2(-1202386023)}{hostname},{someValue.ToInvariantString()}";
        }

        return new SqlConnectionStringBuilder
        {
            DataSource = gatewayHostname,
            Encrypt = useSsl
                ? SqlConnectionEncryptOption.Mandatory
                : SqlConnectionEncryptOption.Optional,
            Pooling = usePooling,
            CommandTimeout = commandTimeout,
            IntegratedSecurity = false,
            UserID = username,
            Password = password,
            ApplicationName = "Codabix"
        };
    }

    public static CodabixEngineDatabaseUpgradeRequiredException CreateEngineDatabaseUpgradeRequiredException(long dbVersion)
    {
        string? productNameInternal = null;
        // Example: version 47 has no last-upgrade text, so the phrase is a fixed prefix plus its
        // product name; version 53 also appends a fixed separator and its text. An unknown version
        // such as 46 leaves productNameInternal null, fills {0} with an empty string and passes
        // null as the product name.
        if (upgradeMessages.TryGetValue(dbVersion, out var tuple))
        {
            var (productName, lastUpgradeVersion) = tuple;
            if (lastUpgradeVersion is null)
            {
                productNameInternal = StringTable.GetString2(-1202385855) + productName;
            }
            else
            {
                productNameInternal = StringTable.GetString2(-1202385855) + productName + StringTable.GetString2(-1202385847) + lastUpgradeVersion;
            }
        }
        return new CodabixEngineDatabaseUpgradeRequiredException(
            string.Format(DbWasCreatedWithOlderCodabixVersionFormatString,
                productNameInternal is null ? string.Empty : StringTable.GetString2(-1202380355) + productNameInternal + StringTable.GetString2(-1202380220)),
            DbWasCreatedWithNewerCodabixVersionMessage, productNameInternal);
    }

    /// <summary>
    /// Returns false only for an error that IsMissingTableError recognizes; any other DbException
    /// propagates. The probe statement ends differently on SQL Server than on the other providers.
    /// </summary>
    public static bool ExistsRegularNodeHistoryValueTable(DbCommand cmd)
    {
        var retValue = true;
        cmd.SetCommandTextExt(
            $"{StringTable.GetString2(-1202385776)}{StringTable.GetString2(-1202385760)}{StringTable.GetString2(-1202385599)}{(cmd.IsMsSqlCommand() ? StringTable.GetString2(-1202385580) : StringTable.GetString2(-1202385663))};");
        try
        {
            cmd.ExecuteNonQuery();
        }
        catch (DbException ex) when (IsMissingTableError(ex))
        {
            retValue = false;
        }

        return retValue;
    }

    /// <summary>
    /// Lazy iterator: the query runs on the first MoveNext, and the reader stays open until
    /// enumeration ends or is disposed, so cmd must not be reused before then. Each table whose
    /// name starts with the prefix (case ignored) yields the number after the prefix; a suffix of
    /// 42 yields 42. When a predicate is given, it filters those ids.
    /// </summary>
    public static IEnumerable<long> EnumeratePerNodeHistoryValueTables(DbCommand cmd,
        Func<long, bool>? predicate = null)
    {
        cmd.SetCommandTextExt(cmd.IsMsSqlCommand()
            ? "SELECT name FROM sys.tables"
            : cmd.IsMySqlCommand()
                ? "SELECT table_name FROM information_schema.tables WHERE table_schema = DATABASE()"
                : "SELECT name FROM sqlite_master WHERE type = 'table'");

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            var tableId = ParseHistoryTableId(reader.GetString(0));
            if (tableId is not null)
            {
                yield return tableId.Value;
            }
        }

        long? ParseHistoryTableId(string tableName)
        {
            if (tableName.StartsWith(StringTable.GetString2(-1202360731), StringComparison.OrdinalIgnoreCase))
            {
                var prefixLength = StringTable.GetString2(-1202360731).Length;
                // long.Parse throws FormatException on a suffix that is not a number, so a table
                // sharing the prefix but not ending in digits aborts the enumeration.
                var id = long.Parse(tableName.AsSpan()[prefixLength..], CultureInfo.InvariantCulture);
                if (predicate?.Invoke(id) ?? true)
                {
                    return id;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// createIfMissing forces initialConnection, and initialConnection forces pooling off, so
    /// creation and first-time checks never run on a pooled connection. An initial connection
    /// leaves the database name out of the connection string and runs the provider's database setup
    /// instead, which may create the database.
    /// </summary>
    public static DbConnection OpenDbConnection(DatabaseKind kind, bool initialConnection = false,
        bool createIfMissing = false, bool usePooling = true)
    {
        if (createIfMissing)
        {
            initialConnection = true;
        }
        if (initialConnection)
        {
            usePooling = false;
        }

        DbConnection conn;
        var projectSettings = CodabixProjectSettings.Instance;
        // History uses its own name only when that name is configured and non-empty; otherwise
        // both kinds use SqlDatabaseName. An empty history name therefore points history at the
        // main database.
        var databaseName = kind == DatabaseKind.History && !string.IsNullOrEmpty(projectSettings.SqlHistoryDatabaseName)
            ? projectSettings.SqlHistoryDatabaseName
            : projectSettings.SqlDatabaseName;
        if (projectSettings.DatabaseMode == CodabixDatabaseMode.LocalSqlite)
        {
            var sqliteFilename = GetSQLiteFilename(kind, CodabixProjectSettings.InstanceProjectDirectory);
            conn = OpenSQLiteConnection(sqliteFilename, createIfMissing);
            if (initialConnection)
            {
                string? databaseJournalMode;
                using (var dispatchCommand = conn.CreateCommand())
                {
                    dispatchCommand.CommandText = "PRAGMA journal_mode";
                    using (var reader = dispatchCommand.ExecuteReader())
                    {
                        reader.Read();
                        databaseJournalMode = reader.GetString(0);
                    }
                }

                CodabixRuntimeLog.Log($"{StringTable.GetString2(-1202387047)}{StringTable.GetString2(-1202385615)}{sqliteFilename}'. " +
                                      $"Database journal mode is {databaseJournalMode}.",
                    CodabixRuntimeLogCategory.DatabaseConnect);
            }
        }
        else if (projectSettings.DatabaseMode == CodabixDatabaseMode.Mssql)
        {
            if (databaseName is null)
            {
                throw new InvalidOperationException($"{nameof(databaseName)} should not be null.");
            }

            var mssqlCsb = GetMsSqlConnectionStringBuilder(usePooling,
                projectSettings.SqlHostname,
                projectSettings.SqlPort,
                projectSettings.SqlUseSsl,
                projectSettings.SqlUsername,
                projectSettings.SqlPassword,
                3600 /* 1 hour */);
            // Initial connections leave InitialCatalog unset because the database may not exist
            // yet; InitializeMsSqlDatabase then switches to it with USE.
            if (!initialConnection)
            {
                mssqlCsb.InitialCatalog = databaseName;
            }

            // Pool limits of 0 to 100 and a 60-second connect timeout are set for every SQL Server
            // connection, alongside the 3600-second command timeout passed to the builder.
            mssqlCsb.MinPoolSize = 0;
            mssqlCsb.MaxPoolSize = 100;
            mssqlCsb.ConnectTimeout = 60;
            if (initialConnection)
            {
                CodabixRuntimeLog.Log(
                    $"{StringTable.GetString2(-1202387047)}{StringTable.GetString2(-1202385514)}{StringTable.GetString2(-1202379980)}{mssqlCsb.DataSource}{StringTable.GetString2(-1202385343)}",
                    CodabixRuntimeLogCategory.DatabaseConnect);
            }
            conn = new SqlConnection(mssqlCsb.ToString());

            // A failure in Open, in the session setup or in the database setup closes the
            // connection before the exception is rethrown, so a half-initialized connection is
            // never returned.
            try
            {
                conn.Open();
                using var dispatchCommand = conn.CreateCommand();
                InitializeMsSqlConnection(dispatchCommand);
                if (initialConnection)
                {
                    var (_, productVersion) = InitializeMsSqlDatabase(dispatchCommand, databaseName, createIfMissing);
                    CodabixRuntimeLog.Log($"{StringTable.GetString2(-1202387047)}{StringTable.GetString2(-1202385334)}{StringTable.GetString2(-1202385405)}{productVersion}.", CodabixRuntimeLogCategory.DatabaseConnect);
                }
            }
            catch
            {
                conn.Close();
                throw;
            }
        }
        else
        {
            if (databaseName is null)
            {
                throw new InvalidOperationException($"{nameof(databaseName)} should not be null.");
            }

            var mysqlCsb = new MySqlConnectionStringBuilder
            {
                Server = projectSettings.SqlHostname,
                Port = checked((uint) (projectSettings.SqlPort is { } sqlPort and not 0 ? sqlPort : 3306)),
                SslMode = projectSettings.SqlUseSsl ? MySqlSslMode.VerifyFull : MySqlSslMode.None,
                UserID = projectSettings.SqlUsername,
                Password = projectSettings.SqlPassword,
                Pipelining = false,
                AllowPublicKeyRetrieval = true,
                GuidFormat = MySqlGuidFormat.Char36,
                NoBackslashEscapes = true,
                Pooling = usePooling,
                DefaultCommandTimeout = 3600 /* 1 hour */,
                ApplicationName = "Codabix"
            };
            if (!initialConnection)
            {
                mysqlCsb.Database = databaseName;
            }

            mysqlCsb.MinimumPoolSize = 0;
            mysqlCsb.MaximumPoolSize = 100;
            mysqlCsb.ConnectionTimeout = 60;
            if (initialConnection)
            {
                CodabixRuntimeLog.Log($"{StringTable.GetString2(-1202387047)}{StringTable.GetString2(-1202385389)}{mysqlCsb.Server}{StringTable.GetString2(-1202385215)}{mysqlCsb.Port.ToString(CultureInfo.InvariantCulture)}{StringTable.GetString2(-1202385207)}",
                    CodabixRuntimeLogCategory.DatabaseConnect);
            }
            conn = new MySqlConnection(mysqlCsb.ToString());

            // Same close-and-rethrow guard as the SQL Server branch; here the database setup is
            // asked to log warnings, so a refused packet-size change shows up in the runtime log.
            try
            {
                conn.Open();
                using var dispatchCommand = conn.CreateCommand();
                InitializeMySqlConnection(dispatchCommand, 3600 /* 1 hour */);
                if (initialConnection)
                {
                    var (_, serverVersion, isMariaDbServerVersion) = InitializeMySqlDatabase(dispatchCommand, databaseName, createIfMissing, true);
                    CodabixRuntimeLog.Log($"{StringTable.GetString2(-1202387047)}{StringTable.GetString2(-1202385197)}{(isMariaDbServerVersion ? "MariaDB" : "MySql")}{StringTable.GetString2(-1202385265)}{StringTable.GetString2(-1202385405)}{serverVersion}.",
                        CodabixRuntimeLogCategory.DatabaseConnect);
                }
            }
            catch
            {
                conn.Close();
                throw;
            }
        }

        return conn;
    }

    /// <summary>
    /// Returns the id unchanged when it is at most NumberHelper.MaxSafeFloatingPointInteger and
    /// throws otherwise, so callers can wrap an insert's generated id inline, as SaveTypes does.
    /// </summary>
    public static long ValidateGeneratedID(long id)
    {
        if (id > Codabix.Utils.NumberHelper.MaxSafeFloatingPointInteger)
        {
            throw new InvalidOperationException(StringTable.GetString2(-1202385252));
        }
        return id;
    }

    /// <summary>
    /// Opens one connection per kind, in order, while holding syncLock. If the k-th one fails, the
    /// connections already opened are disposed from last to first before the exception propagates,
    /// so the caller gets either all connections or none. Passing the same kind twice yields two
    /// independent connections.
    /// </summary>
    internal static DbConnection[] OpenDbConnections(params DatabaseKind[] kinds)
    {
        var conns = new DbConnection[kinds.Length];
        lock (syncLock)
        {
            for (var i = 0; i < conns.Length; i++)
            {
                try
                {
                    conns[i] = OpenDbConnection(kinds[i]);
                }
                catch
                {
                    for (var j = i - 1; j >= 0; j--)
                    {
                        conns[j].Dispose();
                    }
                    throw;
                }
            }
        }

        return conns;
    }

    /// <summary>
    /// Returns true when the main tables were missing and have been created. Phases run in order on
    /// separate connections. First, unpooled initial connections probe for missing tables and
    /// create the schemas. Then pooled connections raise the stored version and save system types.
    /// Last, history storage is converted when its layout disagrees with HistoryValueMode.
    /// allowDbCreation gates creating databases and tables; allowSchemaUpdate gates version
    /// upgrades.
    /// </summary>
    internal static bool UpgradeProjectDatabases(bool allowDbCreation, bool allowSchemaUpdate, Action<string>? notifyOnSchemaUpdate)
    {
        var mainDbTablesMissing = false;
        notifyOnSchemaUpdate?.Invoke(StringTable.GetString2(-1202385119));

        DbConnection mainDbConn, historyDbConn;
        try
        {
            // Opened as initial connections, unpooled, with the database created only when
            // allowDbCreation is set. If the history connection fails, the main one is disposed,
            // and any failure is wrapped in an InvalidOperationException that keeps the original
            // as inner exception.
            mainDbConn = OpenDbConnection(DatabaseKind.Main, true, allowDbCreation, false);
            try
            {
                historyDbConn = OpenDbConnection(DatabaseKind.History, true, allowDbCreation, false);
            }
            catch
            {
                mainDbConn.Dispose();
                throw;
            }
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(StringTable.GetString2(-1202384922), ex);
        }

        var historyDbTablesMissing = false;
        using (mainDbConn)
        using (historyDbConn)
        {
            using (var cmd = mainDbConn.CreateCommand())
            {
                // Success means the main tables exist. Only a missing-table error sets the flag;
                // other errors propagate.
                cmd.SetCommandTextExt(StringTable.GetString2(-1202384819));
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (DbException ex) when (IsMissingTableError(ex))
                {
                    mainDbTablesMissing = true;
                }
            }

            using (var cmd = historyDbConn.CreateCommand())
            {
                // The history probe differs per provider. On SQL Server a DBNull scalar marks the
                // tables missing; on MySQL a null scalar (no row) or a missing-table error does;
                // on SQLite only the missing-table error does.
                if (cmd.IsMsSqlCommand())
                {
                    cmd.SetCommandTextExt(StringTable.GetString2(-1202384785));
                    historyDbTablesMissing = cmd.ExecuteScalar() == DBNull.Value;
                }
                else if (cmd.IsMySqlCommand())
                {
                    cmd.SetCommandTextExt(StringTable.GetString2(-1202384873));
                    try
                    {
                        historyDbTablesMissing = cmd.ExecuteScalar() == null;
                    }
                    catch (DbException ex) when (IsMissingTableError(ex))
                    {
                        historyDbTablesMissing = true;
                    }
                }
                else
                {
                    cmd.SetCommandTextExt(StringTable.GetString2(-1202384681));
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (DbException ex) when (IsMissingTableError(ex))
                    {
                        historyDbTablesMissing = true;
                    }
                }
            }

            // Without allowDbCreation a missing schema is an error even though the connections
            // succeeded. The flags are plain bools, so | gives the same result as || here.
            if (!allowDbCreation && (mainDbTablesMissing | historyDbTablesMissing))
            {
                throw new ArgumentException(StringTable.GetString2(-1202384644));
            }
            if ((mainDbTablesMissing | historyDbTablesMissing) && notifyOnSchemaUpdate != null)
            {
                notifyOnSchemaUpdate(StringTable.GetString2(-1202384638));
            }

            // Creates the main schema from an embedded script chosen by provider, then seeds rows
            // in a fixed order on one command. On SQL Server, extra statements surround some
            // inserts. Parameters are cleared after each statement so none leaks into the next,
            // and GetNowExpression supplies the provider's own syntax for the current time.
            if (mainDbTablesMissing)
            {
                CodabixRuntimeLog.LogInfo(StringTable.GetString2(-1202384491));
                var scriptVariant = mainDbConn.IsMySql() ? "MySql" : mainDbConn.IsMSSQL() ? StringTable.GetString2(-1202384310) : StringTable.GetString2(-1202384449);
                string script;
                // The whole script is sent as one command text, so the provider must accept
                // several statements in one batch.
                using (var reader = new StreamReader(Commons.GetEmbeddedResourceStream(StringTable.GetString2(-1202384298) + scriptVariant + ".sql"), Encoding.UTF8))
                {
                    script = reader.ReadToEnd();
                }
                using (var cmd = mainDbConn.CreateCommand())
                {
                    cmd.CommandText = script;
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = mainDbConn.CreateCommand())
                {
                    if (cmd.IsMsSqlCommand())
                    {
                        cmd.SetCommandTextExt(StringTable.GetString2(-1202384263));
                        cmd.ExecuteNonQuery();
                    }
                    cmd.SetCommandTextExt(StringTable.GetString2(-1202384352) +
                                          $"{StringTable.GetString2(-1202384110)}{cmd.GetNowExpression()}{StringTable.GetString2(-1202377053)}{cmd.GetNowExpression()}{StringTable.GetString2(-1202383899)}");
                    cmd.AddParameterExt(StringTable.GetString2(-1202376118), Array.Empty<byte>());
                    cmd.AddParameterExt(StringTable.GetString2(-1202383998), Array.Empty<byte>());
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    if (cmd.IsMsSqlCommand())
                    {
                        cmd.SetCommandTextExt(StringTable.GetString2(-1202383978));
                        cmd.ExecuteNonQuery();
                    }
                    if (cmd.IsMsSqlCommand())
                    {
                        cmd.SetCommandTextExt(StringTable.GetString2(-1202383808));
                        cmd.ExecuteNonQuery();
                    }
                    cmd.SetCommandTextExt(StringTable.GetString2(-1202383769));
                    // The same parameter name is bound to 1 for this statement and to -1 for the
                    // next one.
                    cmd.AddParameterExt(StringTable.GetString2(-1202378546), 1L);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    cmd.SetCommandTextExt(StringTable.GetString2(-1202383492));
                    cmd.AddParameterExt(StringTable.GetString2(-1202378546), -1L);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    if (cmd.IsMsSqlCommand())
                    {
                        cmd.SetCommandTextExt(StringTable.GetString2(-1202383327));
                        cmd.ExecuteNonQuery();
                    }
                    if (cmd.IsMsSqlCommand())
                    {
                        cmd.SetCommandTextExt(StringTable.GetString2(-1202383808));
                        cmd.ExecuteNonQuery();
                    }
                    // A fresh salt is generated for each newly created database, a hash of a fixed
                    // string is computed with it, and the next insert stores both.
                    var passwordSalt = ByteOrderMarks.GenerateSalt();
                    var passwordHash = ByteOrderMarks.ComputePasswordHash(StringTable.GetString2(-1202383161), passwordSalt);
                    cmd.SetCommandTextExt(
                        $"{StringTable.GetString2(-1202383152)}{cmd.GetNowExpression()}{StringTable.GetString2(-1202382893)}{cmd.GetNowExpression()}{StringTable.GetString2(-1202378697)}");
                    cmd.AddParameterExt(StringTable.GetString2(-1202382881), passwordHash);
                    cmd.AddParameterExt(StringTable.GetString2(-1202382863), passwordSalt);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    if (cmd.IsMsSqlCommand())
                    {
                        cmd.SetCommandTextExt(StringTable.GetString2(-1202383327));
                        cmd.ExecuteNonQuery();
                    }
                    if (cmd.IsMsSqlCommand())
                    {
                        cmd.SetCommandTextExt(StringTable.GetString2(-1202382969));
                        cmd.ExecuteNonQuery();
                    }
                    cmd.SetCommandTextExt(
                        $"{StringTable.GetString2(-1202382927)}{cmd.GetNowExpression()}{StringTable.GetString2(-1202377053)}{cmd.GetNowExpression()}{StringTable.GetString2(-1202378697)}");
                    cmd.ExecuteNonQuery();
                    if (cmd.IsMsSqlCommand())
                    {
                        cmd.SetCommandTextExt(StringTable.GetString2(-1202382797));
                        cmd.ExecuteNonQuery();
                    }
                    cmd.SetCommandTextExt(
                        $"{StringTable.GetString2(-1202382628)}{cmd.GetNowExpression()}{StringTable.GetString2(-1202377053)}{cmd.GetNowExpression()}{StringTable.GetString2(-1202378697)}");
                    cmd.ExecuteNonQuery();
                }
            }

            if (historyDbTablesMissing)
            {
                CodabixRuntimeLog.LogDebug(StringTable.GetString2(-1202382515));
                // The script variant is chosen from the main connection's provider, which matches
                // the history connection because both come from the same project settings.
                var scriptVariant = mainDbConn.IsMySql() ? "MySql" : mainDbConn.IsMSSQL() ? StringTable.GetString2(-1202384310) : StringTable.GetString2(-1202384449);
                string script;
                using (var reader = new StreamReader(Commons.GetEmbeddedResourceStream(StringTable.GetString2(-1202384298) + scriptVariant + StringTable.GetString2(-1202382465)), Encoding.UTF8))
                {
                    script = reader.ReadToEnd();
                }
                using var cmd = historyDbConn.CreateCommand();
                cmd.CommandText = script;
                cmd.ExecuteNonQuery();
            }
        }

        // The probing connections are closed by now; pooled connections are opened as a pair under
        // syncLock for the version upgrade.
        var connections = OpenDbConnections(DatabaseKind.Main, DatabaseKind.History);
        var mainConn = connections[0];
        var historyConn = connections[1];
        try
        {
            long dbVersion;
            try
            {
                // Reads the stored schema version and runs a second statement in the same
                // transaction. The cast requires the version to come back as a 64-bit integer. Any
                // DbException here, after the rollback, becomes an ArgumentException.
                using (var dbTx = mainConn.BeginTransactionExt())
                {
                    try
                    {
                        using (var cmd = mainConn.CreateCommand())
                        {
                            cmd.Transaction = dbTx;
                            cmd.SetCommandTextExt(StringTable.GetString2(-1202382575));
                            dbVersion = (long) cmd.ExecuteScalar()!;
                            cmd.SetCommandTextExt(StringTable.GetString2(-1202382533));
                            cmd.ExecuteNonQuery();
                        }
                        dbTx.Commit();
                    }
                    catch
                    {
                        dbTx.RollbackIgnoreException();
                        throw;
                    }
                }
            }
            catch (DbException ex)
            {
                throw new ArgumentException(StringTable.GetString2(-1202382354), ex);
            }

            // Versions below 45 are outside the upgrade chain and are rejected outright.
            if (dbVersion < 45)
            {
                throw new ArgumentException(StringTable.GetString2(-1202382217));
            }

            // A copy is sorted ascending so steps run in version order. A stored version above the
            // last step's target (54) is rejected with an exception.
            var steps = upgradeSteps.ToList();
            steps.Sort(static (x, y) => x.TargetVersion.CompareTo(y.TargetVersion));
            if (steps.Count > 0 && dbVersion > steps[steps.Count - 1].TargetVersion)
            {
                throw new Exception(StringTable.GetString2(-1202382192));
            }

            var upgradeNotified = false;
            // Every step whose TargetVersion is above the current version runs; a stored version
            // of 50 runs 51, 52, 53 and 54. Without allowSchemaUpdate, the first such step throws
            // the upgrade-required exception before anything changes. The notification is sent
            // once for the whole run.
            for (var i = 0; i < steps.Count; i++)
            {
                var step = steps[i];
                if (dbVersion < step.TargetVersion)
                {
                    if (!allowSchemaUpdate)
                    {
                        throw CreateEngineDatabaseUpgradeRequiredException(dbVersion);
                    }
                    CodabixRuntimeLog.LogInfo($"{StringTable.GetString2(-1202387047)}{StringTable.GetString2(-1202386104)}{StringTable.GetString2(-1202381954)}{dbVersion}{StringTable.GetString2(-1202382034)}{step.TargetVersion}{StringTable.GetString2(-1202385207)}");
                    if (!upgradeNotified)
                    {
                        notifyOnSchemaUpdate?.Invoke(StringTable.GetString2(-1202381885));
                        upgradeNotified = true;
                    }

                    try
                    {
                        // The schema SQL runs on its own command outside the transaction below. If
                        // the migration action then fails, that SQL stays applied while the stored
                        // version keeps its old value.
                        using (var cmd = mainConn.CreateCommand())
                        {
                            string? upgradeSql = null;
                            if (cmd.IsMySqlCommand())
                            {
                                upgradeSql = step.UpgradeSql;
                            }
                            else if (!cmd.IsMsSqlCommand())
                            {
                                upgradeSql = step.FallbackSql ?? step.UpgradeSql;
                            }

                            if (!string.IsNullOrEmpty(upgradeSql))
                            {
                                cmd.CommandText = upgradeSql;
                                cmd.ExecuteNonQuery();
                            }
                            if (cmd.IsMsSqlCommand() && step.ExtraStatements != null)
                            {
                                foreach (var statement in step.ExtraStatements)
                                {
                                    cmd.CommandText = statement;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }

                        // The migration action and the version write share nested transactions.
                        // History commits first, then main; a failure before either commit rolls
                        // back both.
                        using var mainTx = mainConn.BeginTransactionExt();
                        try
                        {
                            using (var mainCmd = mainConn.CreateCommand())
                            {
                                mainCmd.Transaction = mainTx;
                                using var historyTx = historyConn.BeginTransactionExt();
                                try
                                {
                                    using (var historyCmd = historyConn.CreateCommand())
                                    {
                                        historyCmd.Transaction = historyTx;
                                        // The action receives the main and history commands
                                        // already bound to their transactions; dbVersion advances
                                        // before the version row is written.
                                        step.MigrationAction?.Invoke(mainCmd, historyCmd);
                                        dbVersion = step.TargetVersion;
                                        mainCmd.SetCommandTextExt(StringTable.GetString2(-1202381748) + dbVersion.ToInvariantString() + ";");
                                        mainCmd.ExecuteNonQuery();
                                    }
                                    historyTx.Commit();
                                }
                                catch
                                {
                                    historyTx.RollbackIgnoreException();
                                    throw;
                                }
                            }
                            mainTx.Commit();
                        }
                        catch
                        {
                            mainTx.RollbackIgnoreException();
                            throw;
                        }
                    }
                    catch (DbException ex)
                    {
                        // A DbException from any part of the step is wrapped with the target
                        // version in the message; exceptions of other types propagate unwrapped.
                        throw new InvalidOperationException(
                            $"{StringTable.GetString2(-1202381703)}{step.TargetVersion}{StringTable.GetString2(-1202381793)}{StringTable.GetString2(-1202381786)}", ex);
                    }
                }
            }

            // System types are saved on every run, after the upgrades, with insertMembers false,
            // so only type rows are written.
            using (var dbTx = mainConn.BeginTransactionExt())
            {
                try
                {
                    using (var cmd = mainConn.CreateCommand())
                    {
                        cmd.Transaction = dbTx;
                        SaveTypes(cmd, CodabixType.SystemTypes.Values, false);
                    }
                    dbTx.Commit();
                }
                catch
                {
                    dbTx.RollbackIgnoreException();
                    throw;
                }
            }
        }
        finally
        {
            // The nested finally disposes the history connection even when disposing the main one
            // throws.
            try
            {
                mainConn.Dispose();
            }
            finally
            {
                historyConn.Dispose();
            }
        }

        // Reopens history to compare its layout with HistoryValueMode. A regular table is expected
        // exactly when the mode is Overall, and any mismatch triggers conversion.
        bool persistedHistoryDbUsesRegularTable;
        using (var historyModeConn = OpenDbConnection(DatabaseKind.History))
        using (var historyModeCmd = historyModeConn.CreateCommand())
        {
            persistedHistoryDbUsesRegularTable = ExistsRegularNodeHistoryValueTable(historyModeCmd);
        }

        if (persistedHistoryDbUsesRegularTable !=
            (CodabixProjectSettings.Instance.HistoryValueMode == CodabixHistoryValueMode.Overall))
        {
            CodabixRuntimeLog.LogInfo(StringTable.GetString2(-1202381621));
            notifyOnSchemaUpdate?.Invoke(StringTable.GetString2(-1202381578));

            DbConnection persistedDbConn, databaseCleanConn;

            string? tempCopyPath = null;
            // For SQLite the history file is copied next to itself (codabixhistorydb.db becomes
            // codabixhistorydb.db.tmp), and rows are read from the copy while the original is
            // rewritten. The copy is deleted right away on failure and in the final block
            // otherwise. Other providers read and write the same database through two separate
            // connections.
            if (CodabixProjectSettings.Instance.DatabaseMode == CodabixDatabaseMode.LocalSqlite)
            {
                var srcFile = GetSQLiteFilename(DatabaseKind.History,
                    CodabixProjectSettings.InstanceProjectDirectory);
                var ext = Path.GetExtension(srcFile);
                tempCopyPath = Path.ChangeExtension(srcFile, $"{ext}.tmp");
                File.Copy(srcFile, tempCopyPath, true);
                try
                {
                    persistedDbConn = OpenSQLiteConnectionByFilename(tempCopyPath, false, null);
                    try
                    {
                        databaseCleanConn = OpenDbConnection(DatabaseKind.History);
                    }
                    catch
                    {
                        persistedDbConn.Dispose();
                        throw;
                    }
                }
                catch
                {
                    File.Delete(tempCopyPath);
                    throw;
                }
            }
            else
            {
                var pair = OpenDbConnections(DatabaseKind.History, DatabaseKind.History);
                persistedDbConn = pair[0];
                databaseCleanConn = pair[1];
            }

            try
            {
                // Individual mode: rows of the shared table are spread into per-node tables.
                if (CodabixProjectSettings.Instance.HistoryValueMode == CodabixHistoryValueMode.Individual)
                {
                    /* Single table -> one table per node. */
                    using var persistedDbCmd = persistedDbConn.CreateCommand();
                    persistedDbCmd.SetCommandTextExt(StringTable.GetString2(-1202381562));
                    using var targetCmd = databaseCleanConn.CreateCommand();
                    DbTransaction? targetTx = null;
                    try
                    {
                        using (var persistedValueReader = persistedDbCmd.ExecuteReader())
                        {
                            long? currentNodeId = null;
                            DbParameter? ts1 = null, ts2 = null, ts3 = null, ts4 = null, ts5 = null, ts6 = null, ts7 = null, ts8 = null,
                                ts9 = null, ts10 = null, ts11 = null, ts12 = null, ts13 = null, ts14 = null, ts15 = null;
                            while (persistedValueReader.Read())
                            {
                                var rowId = persistedValueReader.GetInt64(StringTable.GetString2(-1202374833));
                                var nodeId = persistedValueReader.GetInt64(StringTable.GetString2(-1202378043));
                                // Rows for one node are expected to arrive consecutively. Each
                                // change of node id commits the previous node's transaction and
                                // runs the create-variant script for the new node outside any
                                // transaction. It then starts a new transaction with a freshly
                                // prepared 15-parameter insert into that node's table. Node ids 4,
                                // 4, 7 cause two setups, one for 4 and one for 7.
                                if (currentNodeId is null || nodeId != currentNodeId.Value)
                                {
                                    currentNodeId = nodeId;
                                    ReleaseTransactionState();
                                    DeleteTypeRecords(targetCmd, nodeId);
                                    targetTx = databaseCleanConn.BeginTransaction();
                                    targetCmd.Transaction = targetTx;
                                    targetCmd.SetCommandTextExt(
                                        StringTable.GetString2(-1202381214) + nodeId.ToInvariantString() +
                                        StringTable.GetString2(-1202381303) + StringTable.GetString2(-1202381293) + StringTable.GetString2(-1202381278) +
                                        StringTable.GetString2(-1202381249) + StringTable.GetString2(-1202381100) + StringTable.GetString2(-1202381074) +
                                        StringTable.GetString2(-1202381182) + StringTable.GetString2(-1202381159) + StringTable.GetString2(-1202381136) +
                                        StringTable.GetString2(-1202380976) + StringTable.GetString2(-1202380937) + StringTable.GetString2(-1202381039) +
                                        StringTable.GetString2(-1202377293) + StringTable.GetString2(-1202377138) + StringTable.GetString2(-1202377109) +
                                        StringTable.GetString2(-1202377206) + StringTable.GetString2(-1202377176) + StringTable.GetString2(-1202381010) +
                                        StringTable.GetString2(-1202380994) + StringTable.GetString2(-1202380840) + StringTable.GetString2(-1202380818) +
                                        StringTable.GetString2(-1202380919) + StringTable.GetString2(-1202380902) + StringTable.GetString2(-1202380882) +
                                        StringTable.GetString2(-1202364346) + StringTable.GetString2(-1202364313) + StringTable.GetString2(-1202364405) +
                                        StringTable.GetString2(-1202364382) + StringTable.GetString2(-1202364224) + StringTable.GetString2(-1202364196) +
                                        StringTable.GetString2(-1202364170) + StringTable.GetString2(-1202364266) + StringTable.GetString2(-1202378697));
                                    ts1 = targetCmd.AddParameterExt(StringTable.GetString2(-1202376818), DbType.Int64);
                                    ts2 = targetCmd.AddParameterExt(StringTable.GetString2(-1202364235), DbType.Int64);
                                    ts3 = targetCmd.AddParameterExt(StringTable.GetString2(-1202364087), DbType.Int32);
                                    ts4 = targetCmd.AddParameterExt(StringTable.GetString2(-1202364071), DbType.Int64);
                                    ts5 = targetCmd.AddParameterExt(StringTable.GetString2(-1202364054), DbType.String, size: int.MaxValue);
                                    ts6 = targetCmd.AddParameterExt(StringTable.GetString2(-1202364039), DbType.Int32);
                                    ts7 = targetCmd.AddParameterExt(StringTable.GetString2(-1202364153), DbType.String, size: 2048);
                                    ts8 = targetCmd.AddParameterExt(StringTable.GetString2(-1202364135), DbType.DateTime);
                                    ts9 = targetCmd.AddParameterExt(StringTable.GetString2(-1202364112), DbType.Int64);
                                    ts10 = targetCmd.AddParameterExt(StringTable.GetString2(-1202363954), DbType.DateTime);
                                    ts11 = targetCmd.AddParameterExt(StringTable.GetString2(-1202363933), DbType.Int64);
                                    ts12 = targetCmd.AddParameterExt(StringTable.GetString2(-1202363909), DbType.Int64);
                                    ts13 = targetCmd.AddParameterExt(StringTable.GetString2(-1202364015), DbType.DateTime);
                                    ts14 = targetCmd.AddParameterExt(StringTable.GetString2(-1202363995), DbType.Int64);
                                    ts15 = targetCmd.AddParameterExt(StringTable.GetString2(-1202363969), DbType.DateTime);
                                    targetCmd.Prepare();
                                }

                                // Values are copied column by column. Only one column is checked
                                // for DBNull and mapped to DBNull.Value; the others are read with
                                // typed getters.
                                ts1!.Value = rowId;
                                ts2!.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363817));
                                ts3!.Value = persistedValueReader.GetInt32(StringTable.GetString2(-1202363800));
                                ts4!.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363783));
                                ts5!.Value = persistedValueReader.GetString(StringTable.GetString2(-1202363893));
                                ts6!.Value = persistedValueReader.GetInt32(StringTable.GetString2(-1202363881));
                                ts7!.Value = persistedValueReader.IsDBNull(StringTable.GetString2(-1202363870))
                                    ? DBNull.Value
                                    : persistedValueReader.GetString(StringTable.GetString2(-1202363870));
                                ts8!.Value = persistedValueReader.GetDateTime(StringTable.GetString2(-1202363851));
                                ts9!.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363699));
                                ts10!.Value = persistedValueReader.GetDateTime(StringTable.GetString2(-1202363672));
                                ts11!.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363654));
                                ts12!.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363757));
                                ts13!.Value = persistedValueReader.GetDateTime(StringTable.GetString2(-1202363738));
                                ts14!.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363717));
                                ts15!.Value = persistedValueReader.GetDateTime(StringTable.GetString2(-1202363566));
                                targetCmd.ExecuteNonQuery();
                            }
                        }

                        // Commits the last node's rows, then runs the V1 non-create script on the
                        // target without a transaction.
                        ReleaseTransactionState();
                        DeleteOtherTypeRecords(targetCmd, null);
                    }
                    finally
                    {
                        // Disposing a transaction still open after an exception rolls it back;
                        // after a normal run targetTx is already null.
                        targetTx?.Dispose();
                    }

                    // The first call has no transaction and only clears parameters. Later calls
                    // clear the previous node's parameters, commit its rows and detach the
                    // transaction, so the next schema script runs without one.
                    void ReleaseTransactionState()
                    {
                        targetCmd.Parameters.Clear();
                        targetTx?.Commit();
                        targetTx?.Dispose();
                        targetTx = null;
                        targetCmd.Transaction = null;
                    }
                }
                else
                {
                    /* One table per node -> single table. */
                    using var transactionalClearCmd = databaseCleanConn.CreateCommand();
                    // Overall mode: the V1 create script runs first without a transaction, then
                    // every per-node table is copied into the shared table inside one transaction.
                    DeleteTypeRecords(transactionalClearCmd, null);
                    using (var persistedDbCmd = persistedDbConn.CreateCommand())
                    {
                        // ToArray closes the enumeration's reader before persistedDbCmd is reused
                        // for each table's select. With no per-node tables, nothing is copied or
                        // dropped.
                        var tableIds = EnumeratePerNodeHistoryValueTables(persistedDbCmd).ToArray();
                        if (tableIds.Length > 0)
                        {
                            using (var transaction = databaseCleanConn.BeginTransaction())
                            {
                                transactionalClearCmd.Transaction = transaction;
                                transactionalClearCmd.SetCommandTextExt(StringTable.GetString2(-1202363541));

                                // Same columns as the per-node insert plus one extra parameter,
                                // which is filled with the table id so each row records its source
                                // node.
                                var ts1 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202376818), DbType.Int64);
                                var ts2 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202377800), DbType.Int64);
                                var ts3 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202364235), DbType.Int64);
                                var ts4 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202364087), DbType.Int32);
                                var ts5 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202364071), DbType.Int64);
                                var ts6 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202364054), DbType.String, size: int.MaxValue);
                                var ts7 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202364039), DbType.Int32);
                                var ts8 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202364153), DbType.String, size: 2048);
                                var ts9 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202364135), DbType.DateTime);
                                var ts10 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202364112), DbType.Int64);
                                var ts11 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202363954), DbType.DateTime);
                                var ts12 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202363933), DbType.Int64);
                                var ts13 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202363909), DbType.Int64);
                                var ts14 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202364015), DbType.DateTime);
                                var ts15 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202363995), DbType.Int64);
                                var ts16 = transactionalClearCmd.AddParameterExt(StringTable.GetString2(-1202363969), DbType.DateTime);
                                transactionalClearCmd.Prepare();
                                foreach (var tableId in tableIds)
                                {
                                    persistedDbCmd.SetCommandTextExt(
                                        StringTable.GetString2(-1202363340) + StringTable.GetString2(-1202381293) + StringTable.GetString2(-1202381278) +
                                        StringTable.GetString2(-1202381249) + StringTable.GetString2(-1202381100) + StringTable.GetString2(-1202381074) +
                                        StringTable.GetString2(-1202381182) + StringTable.GetString2(-1202381159) + StringTable.GetString2(-1202381136) +
                                        StringTable.GetString2(-1202380976) + StringTable.GetString2(-1202380937) + StringTable.GetString2(-1202381039) +
                                        StringTable.GetString2(-1202377293) + StringTable.GetString2(-1202377138) + StringTable.GetString2(-1202377109) +
                                        StringTable.GetString2(-1202377206) + StringTable.GetString2(-1202363198) + tableId.ToInvariantString() +
                                        StringTable.GetString2(-1202363168) + StringTable.GetString2(-1202363157));

                                    // The reader lives for one loop pass, so it is closed before
                                    // persistedDbCmd gets the next table's text.
                                    using var persistedValueReader = persistedDbCmd.ExecuteReader();
                                    while (persistedValueReader.Read())
                                    {
                                        ts1.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202374833));
                                        ts2.Value = tableId;
                                        ts3.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363817));
                                        ts4.Value = persistedValueReader.GetInt32(StringTable.GetString2(-1202363800));
                                        ts5.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363783));
                                        ts6.Value = persistedValueReader.GetString(StringTable.GetString2(-1202363893));
                                        ts7.Value = persistedValueReader.GetInt32(StringTable.GetString2(-1202363881));
                                        ts8.Value = persistedValueReader.IsDBNull(StringTable.GetString2(-1202363870))
                                            ? DBNull.Value
                                            : persistedValueReader.GetString(StringTable.GetString2(-1202363870));
                                        ts9.Value = persistedValueReader.GetDateTime(StringTable.GetString2(-1202363851));
                                        ts10.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363699));
                                        ts11.Value = persistedValueReader.GetDateTime(StringTable.GetString2(-1202363672));
                                        ts12.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363654));
                                        ts13.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363757));
                                        ts14.Value = persistedValueReader.GetDateTime(StringTable.GetString2(-1202363738));
                                        ts15.Value = persistedValueReader.GetInt64(StringTable.GetString2(-1202363717));
                                        ts16.Value = persistedValueReader.GetDateTime(StringTable.GetString2(-1202363566));
                                        transactionalClearCmd.ExecuteNonQuery();
                                    }
                                }

                                transactionalClearCmd.Parameters.Clear();
                                transaction.Commit();
                            }

                            // The drops run after the commit and outside the transaction, so
                            // tables are removed only once all their rows are in the shared table.
                            transactionalClearCmd.Transaction = null;
                            /* drop the (now copied) per-node value tables */
                            foreach (var tableId in tableIds)
                            {
                                DeleteOtherTypeRecords(transactionalClearCmd, tableId);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Disposal and temp-file deletion are nested so that each one still runs when an
                // earlier one throws.
                try
                {
                    try
                    {
                        persistedDbConn.Dispose();
                    }
                    finally
                    {
                        databaseCleanConn.Dispose();
                    }
                }
                finally
                {
                    if (tempCopyPath is not null)
                    {
                        File.Delete(tempCopyPath);
                    }
                }
            }
        }

        // True only when the main schema was created during this call.
        return mainDbTablesMissing;
    }

    /// <summary>
    /// Writes one row per type through a single reused command, whose statement has a
    /// provider-specific start and middle around a shared column list; it then optionally inserts
    /// members. types is enumerated several times (by AtLeast, the type loop and the member loops),
    /// so a lazy sequence is evaluated again each time.
    /// </summary>
    internal static void SaveTypes(DbCommand cmd, IEnumerable<CodabixType> types, bool insertMembers)
    {
        cmd.SetCommandTextExt((cmd.IsMsSqlCommand() ? StringTable.GetString2(-1202363240) : StringTable.GetString2(-1202363138)) +
                              StringTable.GetString2(-1202363082) + cmd.GetNowExpression() +
                              StringTable.GetString2(-1202362688) + cmd.GetNowExpression() +
                              StringTable.GetString2(-1202362673) +
                              (cmd.IsMsSqlCommand() ? StringTable.GetString2(-1202362730) : cmd.IsMySqlCommand() ? StringTable.GetString2(-1202362631) : StringTable.GetString2(-1202362666)) +
                              StringTable.GetString2(-1202362694) + cmd.GetNowExpression() + ";");

        var idParam = cmd.AddParameterExt(StringTable.GetString2(-1202376818), DbType.Int64);
        var nameParam = cmd.AddParameterExt(StringTable.GetString2(-1202377046), DbType.String, size: 2048);
        var displayNameParam = cmd.AddParameterExt(StringTable.GetString2(-1202362468), DbType.String, size: int.MaxValue);
        var descParam = cmd.AddParameterExt(StringTable.GetString2(-1202362447), DbType.String, size: int.MaxValue);
        var fullNameParam = cmd.AddParameterExt(StringTable.GetString2(-1202362302), DbType.String, size: int.MaxValue);
        var typeCodeParam = cmd.AddParameterExt(StringTable.GetString2(-1202362286), DbType.Int32);
        var lengthParam = cmd.AddParameterExt(StringTable.GetString2(-1202362270), DbType.Int32);
        var arrayDimensionsParam = cmd.AddParameterExt(StringTable.GetString2(-1202362256), DbType.String, size: 2048);
        var isValueRestrictedParam = cmd.AddParameterExt(StringTable.GetString2(-1202362366), DbType.Boolean);
        var validationExpressionParam = cmd.AddParameterExt(StringTable.GetString2(-1202362339), DbType.String, size: int.MaxValue);
        // Prepared only when at least two types will reuse the command.
        if (types.AtLeast(2))
        {
            cmd.Prepare();
        }
        foreach (var type in types)
        {
            // Identifier must be set; reading Value on a null identifier throws.
            idParam.Value = type.Identifier!.Value;
            nameParam.Value = type.Name;
            displayNameParam.Value = type.DisplayName;
            descParam.Value = type.Description;
            fullNameParam.Value = type.FullName;
            typeCodeParam.Value = (int) type.TypeCode;
            // A null length is sent as DBNull, and so are null array dimensions. A null entry
            // inside the dimensions is written as -1, which LoadTypes turns back into null, so [3,
            // null] is stored as 3 and -1.
            lengthParam.Value = (object?) type.Length ?? DBNull.Value;
            arrayDimensionsParam.Value = type.ArrayDimensions is null
                ? DBNull.Value
                : string.Join(StringTable.GetString2(-1202386014), type.ArrayDimensions.Select(static i => (i ?? -1).ToInvariantString()));
            isValueRestrictedParam.Value = type.IsValueRestricted();
            validationExpressionParam.Value = (object?) type.ValidationExpression() ?? DBNull.Value;
            cmd.ExecuteNonQuery();
        }
        cmd.Parameters.Clear();

        var defaultValues = new List<KeyValuePair<long, long>>();
        // Member rows: fields carry a field type id and no value; values carry a value and no
        // field type. Each insert returns its new row id through the appended last-inserted-id
        // query, and ValidateGeneratedID checks it.
        if (insertMembers)
        {
            cmd.SetCommandTextExt(
                $"{StringTable.GetString2(-1202362311)}{StringTable.GetString2(-1202362152)}{StringTable.GetString2(-1202362132)}{StringTable.GetString2(-1202362114)}" +
                $"{StringTable.GetString2(-1202362215)}{StringTable.GetString2(-1202381074)}{StringTable.GetString2(-1202362192)}{StringTable.GetString2(-1202362038)}" +
                $"{StringTable.GetString2(-1202362012)}{StringTable.GetString2(-1202377176)}{StringTable.GetString2(-1202362109)}{StringTable.GetString2(-1202362092)}" +
                $"{StringTable.GetString2(-1202362073)}{StringTable.GetString2(-1202362049)}{StringTable.GetString2(-1202380919)}{StringTable.GetString2(-1202361897)}" +
                $"{StringTable.GetString2(-1202377066)}{cmd.GetNowExpression()}{StringTable.GetString2(-1202386014)}{StringTable.GetString2(-1202377066)}{cmd.GetNowExpression()}{StringTable.GetString2(-1202361874)}" +
                cmd.GetSqlForGettingLastInsertedID());

            var typeIdParam = cmd.AddParameterExt(StringTable.GetString2(-1202361864), DbType.Int64);
            var memberNameParam = cmd.AddParameterExt(StringTable.GetString2(-1202377046), DbType.String, size: 750);
            var memberDisplayNameParam = cmd.AddParameterExt(StringTable.GetString2(-1202362468), DbType.String, size: int.MaxValue);
            var memberDescParam = cmd.AddParameterExt(StringTable.GetString2(-1202362447), DbType.String, size: int.MaxValue);
            var fieldValueParam = cmd.AddParameterExt(StringTable.GetString2(-1202364054), DbType.String, size: int.MaxValue);
            var fieldTypeParam = cmd.AddParameterExt(StringTable.GetString2(-1202361978), DbType.Int64);
            cmd.Prepare();
            foreach (var type in types)
            {
                foreach (var field in type.Fields)
                {
                    // Field types must already have identifiers. An unsaved field type throws
                    // ArgumentException; rows inserted earlier in this call are left to the
                    // caller's transaction.
                    if (field.FieldType.Identifier is null)
                    {
                        throw new ArgumentException(StringTable.GetString2(-1202361957));
                    }

                    typeIdParam.Value = type.Identifier!.Value;
                    memberNameParam.Value = field.Name;
                    memberDisplayNameParam.Value = field.DisplayName;
                    memberDescParam.Value = field.Description;
                    fieldTypeParam.Value = field.FieldType.Identifier.Value;
                    fieldValueParam.Value = DBNull.Value;
                    ValidateGeneratedID((long) cmd.ExecuteScalar()!);
                }

                foreach (var value in type.Values)
                {
                    typeIdParam.Value = type.Identifier!.Value;
                    memberNameParam.Value = value.Name;
                    memberDisplayNameParam.Value = value.DisplayName;
                    memberDescParam.Value = value.Description;
                    fieldTypeParam.Value = DBNull.Value;
                    fieldValueParam.Value = (object?) value.Value ?? DBNull.Value;
                    var rowId = ValidateGeneratedID((long) cmd.ExecuteScalar()!);

                    // The default value is matched by reference, not by equality, so only the
                    // exact instance held in DefaultValue is recorded with its new row id.
                    if (ReferenceEquals(type.DefaultValue, value))
                    {
                        defaultValues.Add(new KeyValuePair<long, long>(type.Identifier.Value, rowId));
                    }
                }
            }

            cmd.Parameters.Clear();

            // A second pass stores each default value's row id on its type, because that id exists
            // only once the value row has been inserted.
            if (defaultValues.Count > 0)
            {
                cmd.SetCommandTextExt(StringTable.GetString2(-1202361763));

                var idParam1 = cmd.AddParameterExt(StringTable.GetString2(-1202376818), DbType.Int64);
                var idParam2 = cmd.AddParameterExt(StringTable.GetString2(-1202361816), DbType.Int64);
                cmd.Prepare();
                foreach (var pair in defaultValues)
                {
                    idParam1.Value = pair.Key;
                    idParam2.Value = pair.Value;
                    cmd.ExecuteNonQuery();
                }

                cmd.Parameters.Clear();
            }
        }
    }

    /// <summary>
    /// Reads type definitions with three queries on one command: the matching type ids, then all
    /// members of those types, then the type rows. A null ids loads with a parameter bound to
    /// UserDefinedTypeIDOffset; an empty ids sequence returns an empty list at once. isNested
    /// changes one fragment of the first query.
    /// </summary>
    internal static List<CodabixType> LoadTypes(DbCommand cmd, bool isNested, IEnumerable<long>? ids)
    {
        var types = new List<CodabixType>();
        if (ids is not null)
        {
            if (!ids.Any())
            {
                return types;
            }
        }

        var typeIds = new HashSet<long>();
        // Ids are formatted invariantly and joined into the SQL text; they are longs, so no
        // quoting is needed.
        var idsCondition = ids is not null
            ? StringTable.GetString2(-1202361794) + string.Join(StringTable.GetString2(-1202386014), ids.Select(static id => id.ToInvariantString())) + StringTable.GetString2(-1202380220)
            : StringTable.GetString2(-1202361650);
        cmd.SetCommandTextExt(
            $"{StringTable.GetString2(-1202363340)}{StringTable.GetString2(-1202361625)}{StringTable.GetString2(-1202361609)}{StringTable.GetString2(-1202361715)}" +
            $"{StringTable.GetString2(-1202361703)}{StringTable.GetString2(-1202361685)}{StringTable.GetString2(-1202361674)}" +
            $"{(isNested ? StringTable.GetString2(-1202378707) : StringTable.GetString2(-1202361534))}{StringTable.GetString2(-1202361510)}{StringTable.GetString2(-1202361674)}" +
            $"{idsCondition}{StringTable.GetString2(-1202378697)}");
        if (ids is null)
        {
            cmd.AddParameterExt(StringTable.GetString2(-1202361495), CodabixType.UserDefinedTypeIDOffset);
        }
        using (var reader = cmd.ExecuteReader())
        {
            while (reader.Read())
            {
                var typeId = reader.GetInt64(StringTable.GetString2(-1202374833));
                _ = reader.GetInt32(StringTable.GetString2(-1202361482));
                typeIds.Add(typeId);
            }
        }
        cmd.Parameters.Clear();

        if (typeIds.Count == 0)
        {
            return types;
        }

        var idList = string.Join(StringTable.GetString2(-1202386014), typeIds.Select(static id => id.ToInvariantString()));
        var typeValues = new Dictionary<long, IDictionary<long, CodabixTypeValue>>();
        var typeFields = new Dictionary<long, IList<(string Name, string DisplayName, string Description, long FieldTypeId)>>();
        var referencedTypeIds = new List<long>();
        cmd.SetCommandTextExt(
            $"{StringTable.GetString2(-1202363340)}{StringTable.GetString2(-1202381293)}{StringTable.GetString2(-1202361593)}{StringTable.GetString2(-1202377230)}" +
            $"{StringTable.GetString2(-1202361574)}{StringTable.GetString2(-1202361548)}{StringTable.GetString2(-1202361394)}{StringTable.GetString2(-1202361373)}" +
            $"{StringTable.GetString2(-1202361715)}{StringTable.GetString2(-1202361350)}{StringTable.GetString2(-1202361685)}{StringTable.GetString2(-1202361454)}" +
            $"{idList}{StringTable.GetString2(-1202362673)}{StringTable.GetString2(-1202361430)}");
        using (var reader = cmd.ExecuteReader())
        {
            while (reader.Read())
            {
                var memberId = reader.GetInt64(StringTable.GetString2(-1202374833));
                var typeId = reader.GetInt64(StringTable.GetString2(-1202361269));
                var name = reader.GetString(StringTable.GetString2(-1202376869));
                var displayName = reader.GetString(StringTable.GetString2(-1202361258));
                var description = reader.GetString(StringTable.GetString2(-1202361240));
                long? fieldTypeId = reader.IsDBNull(StringTable.GetString2(-1202361222))
                    ? null
                    : reader.GetInt64(StringTable.GetString2(-1202361222));
                // A row with a field type id is a struct field; a row without one is an enumerated
                // value. Values go into a SortedDictionary keyed by member id, so they come back
                // in ascending member-id order.
                if (fieldTypeId.HasValue)
                {
                    if (!typeFields.TryGetValue(typeId, out var fields))
                    {
                        fields = new List<(string Name, string DisplayName, string Description, long FieldTypeId)>();
                        typeFields.Add(typeId, fields);
                    }
                    fields.Add((name, displayName, description, fieldTypeId.Value));
                    // Field types at or above UserDefinedTypeIDOffset are user types that will be
                    // loaded recursively; lower ids are resolved from CodabixType.SystemTypes.
                    if (fieldTypeId.Value >= CodabixType.UserDefinedTypeIDOffset)
                    {
                        referencedTypeIds.Add(fieldTypeId.Value);
                    }
                }
                else
                {
                    var value = new CodabixTypeValue(name, displayName, description,
                        reader.IsDBNull(StringTable.GetString2(-1202363893)) ? null : reader.GetString(StringTable.GetString2(-1202363893)));
                    if (!typeValues.TryGetValue(typeId, out var values))
                    {
                        values = new SortedDictionary<long, CodabixTypeValue>();
                        typeValues.Add(typeId, values);
                    }
                    values.Add(memberId, value);
                }
            }
        }

        // The recursive call with isNested true overwrites cmd.CommandText, which is why the third
        // query is set only afterwards. Recursion ends at a level that references no user types,
        // because an empty id list returns at once.
        var referencedTypes = new Dictionary<long, CodabixType>(
            LoadTypes(cmd, true, referencedTypeIds).Select(static t => new KeyValuePair<long, CodabixType>(t.Identifier!.Value, t)));

        cmd.SetCommandTextExt(
            $"{StringTable.GetString2(-1202363340)}{StringTable.GetString2(-1202381293)}{StringTable.GetString2(-1202377250)}{StringTable.GetString2(-1202377230)}" +
            $"{StringTable.GetString2(-1202361574)}{StringTable.GetString2(-1202361548)}{StringTable.GetString2(-1202361332)}{StringTable.GetString2(-1202361307)}" +
            $"{StringTable.GetString2(-1202361286)}{StringTable.GetString2(-1202361135)}{StringTable.GetString2(-1202361112)}{StringTable.GetString2(-1202361208)}" +
            $"{StringTable.GetString2(-1202361171)}{StringTable.GetString2(-1202361715)}{StringTable.GetString2(-1202361703)}{StringTable.GetString2(-1202361685)}" +
            $"{StringTable.GetString2(-1202361015)}{idList}{StringTable.GetString2(-1202378697)}");
        using (var reader = cmd.ExecuteReader())
        {
            while (reader.Read())
            {
                var typeId = reader.GetInt64(StringTable.GetString2(-1202374833));
                var typeCode = (CodabixTypeCode) reader.GetInt32(StringTable.GetString2(-1202361482));
                // Stored dimensions are split on commas and -1 becomes null, so "3,-1" gives [3,
                // null].
                var arrayDimensions = reader.IsDBNull(StringTable.GetString2(-1202360996))
                    ? null
                    : reader.GetString(StringTable.GetString2(-1202360996)).Split(',')
                        .Select(static s => int.Parse(s, CultureInfo.InvariantCulture) is var dimension and not -1 ? dimension : (int?) null)
                        .ToList();
                var isValueRestricted = reader.GetBoolean(StringTable.GetString2(-1202360977));
                long? defaultValueId = reader.IsDBNull(StringTable.GetString2(-1202361081))
                    ? null
                    : reader.GetInt64(StringTable.GetString2(-1202361081));
                var validationExpression = reader.IsDBNull(StringTable.GetString2(-1202361062))
                    ? null
                    : reader.GetString(StringTable.GetString2(-1202361062));
                var validators = new List<ICodabixTypeValidator>();
                CodabixTypeValue? defaultValue;
                var fields = new List<CodabixTypeField>();
                // Only struct types get fields, and a struct with no field rows gets an empty
                // list. A field type id found in neither referencedTypes nor SystemTypes throws
                // KeyNotFoundException.
                if (typeCode == CodabixTypeCode.Struct)
                {
                    if (!typeFields.TryGetValue(typeId, out var fieldInfos))
                    {
                        fieldInfos = Array.Empty<(string Name, string DisplayName, string Description, long FieldTypeId)>();
                    }
                    foreach (var (fieldName, fieldDisplayName, fieldDescription, fieldTypeId) in fieldInfos)
                    {
                        var fieldType = fieldTypeId >= CodabixType.UserDefinedTypeIDOffset ? referencedTypes[fieldTypeId] : CodabixType.SystemTypes[fieldTypeId];
                        fields.Add(new CodabixTypeField(fieldName, fieldDisplayName, fieldDescription, fieldType));
                    }
                }

                if (!typeValues.TryGetValue(typeId, out var values))
                {
                    values = new Dictionary<long, CodabixTypeValue>();
                }
                // Adds a regex validator for a non-empty expression and a values validator over
                // this type's values when the type is value-restricted. A restricted type without
                // values gets a validator over an empty set.
                if (!string.IsNullOrEmpty(validationExpression))
                {
                    validators.Add(new CodabixTypeRegexValidator(validationExpression));
                }
                if (isValueRestricted)
                {
                    validators.Add(new CodabixTypeValuesValidator(values.Select(static kv => kv.Value)));
                }
                // The default id must be one of this type's value ids, or the indexer throws
                // KeyNotFoundException.
                defaultValue = defaultValueId is null ? null : values[defaultValueId.Value];

                var type = new CodabixType(
                    typeId,
                    reader.GetString(StringTable.GetString2(-1202376869)),
                    reader.GetString(StringTable.GetString2(-1202361258)),
                    reader.GetString(StringTable.GetString2(-1202361240)),
                    reader.GetString(StringTable.GetString2(-1202361033)),
                    typeCode,
                    fields,
                    reader.IsDBNull(StringTable.GetString2(-1202360892)) ? null : reader.GetInt32(StringTable.GetString2(-1202360892)),
                    arrayDimensions,
                    values.Select(static kv => kv.Value),
                    validators,
                    defaultValue,
                    (object?) null);
                types.Add(type);
            }
        }

        return types;
    }

    /// <summary>
    /// Breadth-first walk from startId along the parent column. Each round selects the rows whose
    /// parent is in the current set and keeps the ids not seen before. Returns false once targetId
    /// is reached, including when targetId equals startId, and true when no new ids remain. With
    /// children 5→7 and 7→9, target 9 gives false after two rounds; visitedIds keeps cycles from
    /// looping forever.
    /// </summary>
    internal static bool IsAcyclicReference(DbCommand cmd, string tableName, string idColumnName, string parentColumnName, long startId, long targetId)
    {
        var currentIds = new List<long>();
        var visitedIds = new List<long>();
        currentIds.Add(startId);
        visitedIds.AddRange(currentIds);
        while (currentIds.Count > 0)
        {
            if (currentIds.Contains(targetId))
            {
                return false;
            }

            var idList = new StringBuilder();
            for (var i = 0; i < currentIds.Count; i++)
            {
                if (i > 0)
                {
                    idList.Append(StringTable.GetString2(-1202386014));
                }
                idList.Append(currentIds[i].ToInvariantString());
            }
            currentIds.Clear();

            // Table and column names go through QuoteIdentifier; the ids are invariant longs
            // joined into the text.
            cmd.CommandText =
                $"{StringTable.GetString2(-1202363340)}{QuoteIdentifier(idColumnName)}{StringTable.GetString2(-1202386104)}{StringTable.GetString2(-1202361715)}" +
                $"{QuoteIdentifier(tableName)}{StringTable.GetString2(-1202386104)}{StringTable.GetString2(-1202361685)}{QuoteIdentifier(parentColumnName)}" +
                $"{StringTable.GetString2(-1202360877)}{idList}{StringTable.GetString2(-1202378697)}";
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var childId = reader.GetInt64(0);
                    if (!visitedIds.Contains(childId))
                    {
                        currentIds.Add(childId);
                    }
                }
                visitedIds.AddRange(currentIds);
            }
        }

        return true;
    }

    /// <summary>
    /// Runs the create-variant schema script: V2 with the id substituted when nodeId is given, V1
    /// otherwise.
    /// </summary>
    internal static void DeleteTypeRecords(DbCommand cmd, long? nodeId)
    {
        ExecuteSchemaScript(cmd, true, nodeId);
    }

    /// <summary>
    /// Runs the non-create variant, chosen by nodeId in the same way.
    /// </summary>
    internal static void DeleteOtherTypeRecords(DbCommand cmd, long? nodeId)
    {
        ExecuteSchemaScript(cmd, false, nodeId);
    }

    /// <summary>
    /// Enabling sets every bit above the low 34 by ORing with ~0x3_FFFF_FFFF; disabling clears
    /// those bits and keeps only the low 34. For example, 0x1 becomes 0xFFFF_FFFC_0000_0001 and
    /// then returns to 0x1.
    /// </summary>
    internal static CodabixNodePropertyAccess SetPropertyAccessBit(CodabixNodePropertyAccess access, bool enable)
    {
        if (enable)
        {
            return (CodabixNodePropertyAccess) ((long) access | ~0x3_FFFF_FFFFL);
        }
        return (CodabixNodePropertyAccess) ((long) access & 0x3_FFFF_FFFFL);
    }

    /// <summary>
    /// Same scheme with a 7-bit boundary: 0x5 becomes 0xFFFF_FFFF_FFFF_FF85 when enabled and 0x5
    /// when disabled.
    /// </summary>
    internal static CodabixNodeOperationAccess SetOperationAccessBit(CodabixNodeOperationAccess access, bool enable)
    {
        if (enable)
        {
            return (CodabixNodeOperationAccess) ((long) access | ~0x7FL);
        }
        return (CodabixNodeOperationAccess) ((long) access & 0x7FL);
    }

    /// <summary>
    /// SQLite needs both the Constraint result code and a fixed message prefix. MySQL matches
    /// DuplicateKeyEntry, and SQL Server matches error numbers 2601 or 2627. Any other exception
    /// type gives false.
    /// </summary>
    internal static bool IsConstraintViolation(DbException ex)
    {
        var isViolation = ex is SQLiteException sqliteEx &&
                          sqliteEx.ResultCode == SQLiteErrorCode.Constraint &&
                          sqliteEx.Message.StartsWith(StringTable.GetString2(-1202360865), StringComparison.Ordinal);
        if (!isViolation)
        {
            if (ex is MySqlException mySqlEx)
            {
                isViolation = mySqlEx.ErrorCode == MySqlErrorCode.DuplicateKeyEntry;
            }
            else
            {
                isViolation = ex is SqlException sqlEx && sqlEx.Number is 2601 or 2627;
            }
        }
        return isViolation;
    }

    /// <summary>
    /// For SQLite, any exception with the generic Error result code counts, so errors other than a
    /// missing table also return true.
    /// </summary>
    internal static bool IsMissingTableError(DbException ex)
    {
        if (ex is SQLiteException sqliteEx)
        {
            return sqliteEx.ResultCode == SQLiteErrorCode.Error;
        }
        if (ex is MySqlException mySqlEx)
        {
            return mySqlEx.ErrorCode == MySqlErrorCode.NoSuchTable;
        }
        return ex is SqlException sqlEx && sqlEx.Number == 208;
    }

    /// <summary>
    /// FailIfMissing is the inverse of createIfMissing, so a missing file throws unless creation
    /// was requested. DateTimeKind Utc makes dates read back as UTC, and pooling is off.
    /// </summary>
    private static SQLiteConnection CreateSQLiteConnection(string filename, bool createIfMissing)
    {
        var builder = new SQLiteConnectionStringBuilder
        {
            DataSource = filename,
            FailIfMissing = !createIfMissing,
            DateTimeKind = DateTimeKind.Utc,
            SetDefaults = false,
            Pooling = false
        };
        return new SQLiteConnection(builder.ToString(), true);
    }

    private static DbConnection OpenSQLiteConnection(string filename, bool createIfMissing)
        => OpenSQLiteConnectionByFilename(filename, createIfMissing, 3600);

    /// <summary>
    /// Each version part is cut at its first non-digit, so "8.0.30-log" yields the parts 8, 0 and
    /// 30, which are then joined and parsed. A server below the minimum for its brand throws, with
    /// both versions in the message.
    /// </summary>
    private static (Version Version, bool IsMariaDb) ParseServerVersion(string serverVersion)
    {
        var isMariaDb = false;
        if (serverVersion.Contains(StringTable.GetString2(-1202360943)))
        {
            isMariaDb = true;
        }

        IEnumerable<string> parts = serverVersion.Split('.');
        parts = parts.Select(static part => new string(part.TakeWhile(char.IsDigit).ToArray()));
        var version = new Version(string.Join(StringTable.GetString2(-1202379972), parts));

        var versionMinimum = isMariaDb ? minimumMariaDbVersion : minimumMySqlVersion;
        var databaseBrandLabelDisplayName = isMariaDb ? "MariaDB" : "MySql";
        if (version < versionMinimum)
        {
            throw new InvalidOperationException(
                $"{databaseBrandLabelDisplayName}{StringTable.GetString2(-1202386104)}{versionMinimum}{StringTable.GetString2(-1202360930)}" +
                $"{StringTable.GetString2(-1202360912)}{databaseBrandLabelDisplayName}{StringTable.GetString2(-1202386104)}{version}{StringTable.GetString2(-1202379972)}");
        }

        return (version, isMariaDb);
    }

    /// <summary>
    /// The provider comes from the command's concrete type; any other command type throws
    /// InvalidOperationException. With a node id, every occurrence of a fixed placeholder in the V2
    /// script is replaced by the invariant id.
    /// </summary>
    private static void ExecuteSchemaScript(DbCommand cmd, bool create, long? nodeId)
    {
        CodabixDatabaseMode databaseMode;
        if (cmd is SQLiteCommand)
        {
            databaseMode = CodabixDatabaseMode.LocalSqlite;
        }
        else if (cmd is MySqlCommand)
        {
            databaseMode = CodabixDatabaseMode.MySql;
        }
        else if (cmd is SqlCommand)
        {
            databaseMode = CodabixDatabaseMode.Mssql;
        }
        else
        {
            throw new InvalidOperationException();
        }

        var script = schemaScriptCache[(nodeId.HasValue, databaseMode, create)];
        if (nodeId.HasValue)
        {
            script = script.Replace(StringTable.GetString2(-1202360750), nodeId.Value.ToInvariantString());
        }
        cmd.CommandText = script;
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Reads the key row for keyId and parses it. An absent row, a null column or a catchable parse
    /// failure leads to createKey, and the new key data is written with a provider-specific
    /// statement and returned. With command null, the method opens and disposes its own unpooled
    /// main connection and command; a command passed in is used as is and left open.
    /// </summary>
    private static T LoadOrCreateSecurityKey<T>(long keyId, Func<string, T> parseKey, Func<(T Key, string Data)> createKey, DbCommand? command)
        where T : class
    {
        var conn = command is null ? OpenDbConnection(DatabaseKind.Main, false, false, false) : null;
        try
        {
            var cmd = command ?? conn!.CreateCommand();
            try
            {
                cmd.SetCommandTextExt($"{StringTable.GetString2(-1202360707)}{StringTable.GetString2(-1202360811)}{StringTable.GetString2(-1202360784)}{keyId.ToInvariantString()};");
                string? keyData = null;
                T? key = null;
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        keyData = reader.IsDBNull(StringTable.GetString2(-1202360636)) ? null : reader.GetString(StringTable.GetString2(-1202360636));
                    }
                }

                try
                {
                    // Parse exceptions for which CanCatch is true are swallowed, so a stored key
                    // that cannot be parsed is replaced by a new one.
                    if (keyData != null)
                    {
                        key = parseKey(keyData);
                    }
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                }

                if (key is null)
                {
                    (key, keyData) = createKey();
                    cmd.SetCommandTextExt((cmd.IsMsSqlCommand() ? StringTable.GetString2(-1202360587) : StringTable.GetString2(-1202360622)) +
                                          StringTable.GetString2(-1202360552) + cmd.GetNowExpression() +
                                          StringTable.GetString2(-1202362688) + cmd.GetNowExpression() +
                                          StringTable.GetString2(-1202360437) +
                                          (cmd.IsMsSqlCommand() ? StringTable.GetString2(-1202362730) : cmd.IsMySqlCommand() ? StringTable.GetString2(-1202362631) : StringTable.GetString2(-1202362666)) +
                                          StringTable.GetString2(-1202360427));
                    cmd.AddParameterExt(StringTable.GetString2(-1202376818), keyId);
                    cmd.AddParameterExt(StringTable.GetString2(-1202360395), keyData);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                return key;
            }
            finally
            {
                // Only the command and connection created inside this method are disposed.
                if (command is null)
                {
                    cmd.Dispose();
                }
            }
        }
        finally
        {
            if (command is null)
            {
                conn!.Dispose();
            }
        }
    }

    /// <summary>
    /// One step of the upgrade chain; fields left null are skipped.
    /// </summary>
    private sealed class UpgradeStep
    {
        /// <summary>
        /// Schema version stored once the step succeeds.
        /// </summary>
        public int TargetVersion;

        /// <summary>
        /// Runs on MySQL, and also on SQLite when FallbackSql is null.
        /// </summary>
        public string? UpgradeSql;

        /// <summary>
        /// Run only on SQL Server, each statement as its own command.
        /// </summary>
        public string[]? ExtraStatements;

        /// <summary>
        /// SQLite variant; an empty string runs nothing and does not fall back to UpgradeSql.
        /// </summary>
        public string? FallbackSql;

        /// <summary>
        /// Runs on every provider, with the main and history commands bound to their transactions.
        /// </summary>
        public Action<DbCommand, DbCommand>? MigrationAction;
    }
}
