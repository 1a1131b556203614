// ============================================================================================================
// THE ENGINE'S SQL SCHEMA (decided by edb; every SQL text of the engine uses exactly these names). Schema version 54.
// Style: tables t<Name>, columns u<Name> (the clear-text SQL of UserService), primary key uIndex BIGINT,
// audit columns uModifiedBy BIGINT, uModifiedAt DATETIME, uCreatedBy BIGINT, uCreatedAt DATETIME (UTC, written with
// cmd.GetNowExpression(); "by" = user id, 1 = the admin/system user), soft delete uIsDeleted INT (0/1) where listed.
// Identifiers are quoted with '"' (Database.QuoteIdentifier); MySQL sessions run with sql_mode ANSI_QUOTES.
// Parameter names always start with '@'. "auto" = auto-increment id (SQLite INTEGER PRIMARY KEY AUTOINCREMENT,
// MySQL AUTO_INCREMENT, MSSQL IDENTITY); read the new id with cmd.GetSqlForGettingLastInsertedID() after ";".
// Column types: INT -> reader.GetInt32, BIGINT -> GetInt64, DOUBLE -> GetDouble, BOOLEAN -> GetBoolean, TEXT/VARCHAR -> GetString,
// BLOB -> GetBytesExt, DATETIME -> GetDateTime (UTC). "NN" = NOT NULL; other columns are NULL-able.
//
// MAIN DATABASE (codabixdb.db / SqlDatabaseName)
//  tManagedVariable (uName VARCHAR(255) PK, StoredValueAsInteger BIGINT NN, uModifiedAt, uCreatedAt)
//      holds exactly one row: uName = 'Codabix.Ext.Platform.Variables.Basic.DatabaseVersion', the DB schema version (54)
//      (Database.ManagedVariablesTableName / ManagedVariableListItemIdFieldName; Database.EngineComputerDatabasePrefix = "")
//  tSecurityKey (uIndex BIGINT PK [1 = password key, 2 = signing key], uKeyData TEXT, uModifiedAt, uCreatedAt)
//      (CodabixEngine.ResetSecurityKeys: "DELETE FROM \"tSecurityKey\" WHERE uIndex IN (" + "1,2" + ");")
//  tUser (uIndex auto, uFirstName NN, uLastName NN, uLoginName VARCHAR(255) UNIQUE, uLoginEmail VARCHAR(255) UNIQUE,
//         uLoginPhone VARCHAR(255) UNIQUE, uLoginPassword BLOB, uLoginSalt BLOB, uIsDeleted NN, audit)
//      uIndex 1 = the admin ("DataServer user", uLoginName 'admin', default password 'admin'; also the user id of the audit columns),
//      uIndex -1 = the anonymous user (no login; its groups give the access without login). Deleting sets uIsDeleted = 1 and the
//      three login columns to NULL. Password: uLoginPassword = CodabixPasswordSecurity.CreateSaltedPasswordHash(password, uLoginSalt).
//  tUserGroup (uIndex auto, uName NN, uAccessType INT NN (CodabixUserGroupAccessType), uIsDeleted NN, audit)
//  tUser_UserGroup (uUser BIGINT NN, uUserGroup BIGINT NN, audit; PK (uUser, uUserGroup))
//  tNode_UserGroup (uNode BIGINT NN, uUserGroup BIGINT NN, audit; PK (uNode, uUserGroup))
//  tNode (uIndex auto, uUUID VARCHAR(36) NN UNIQUE, uParent BIGINT, uPosition BIGINT NN, uVirtualLinkDestination BIGINT,
//         uName TEXT, uDisplayName TEXT, uDescription TEXT, uType INT NN (CodabixNodeType), uValueType BIGINT (tType.uIndex),
//         uIsDeleted NN, uPath BLOB, uLocation TEXT, uPathType BIGINT (tType.uIndex), uUnit TEXT, uHistoryOptions INT NN,
//         uHistoryInterval INT, uMaxValueAge INT, uHistoryResolution DOUBLE, uMaxHistoryValues BIGINT, uMaxHistoryAge BIGINT,
//         uMinValue DOUBLE, uMaxValue DOUBLE, uHysteresis DOUBLE, uScalingFactor DOUBLE, uScalingOffset DOUBLE, uFormat TEXT,
//         uToken TEXT, uReadPropertyAccess BIGINT NN, uWritePropertyAccess BIGINT NN, uOperationAccess BIGINT NN, audit)
//      seed: the root node uIndex 1, uUUID CodabixSystemNodeIdentifiers.MainNode ('5a2f9628-1b99-44de-9b4c-697fc2d03285'),
//      uParent NULL, uName/uDisplayName 'Nodes', uType 0 (Folder), the three access columns 0
//  tNodeValue (uNode BIGINT PK, <value columns>, audit)   -- the last value of each value node
//  tType (uIndex BIGINT PK [< 20000 system types, >= 20000 user types], uIsDeleted NN, uName NN, uDisplayName NN, uDescription NN,
//         uFullName NN, uTypeCode INT NN, uLength INT, uArrayDimensions VARCHAR(2048), uIsValueRestricted BOOLEAN NN,
//         uValidationExpression TEXT, uDefaultValue BIGINT (tTypeMember.uIndex), audit)
//  tTypeMember (uIndex auto, uType BIGINT NN (tType.uIndex), uName VARCHAR(750) NN, uDisplayName NN, uDescription NN,
//         uValue TEXT (an enum value), uFieldType BIGINT (the type of a struct field), audit)
//  tScript (uIndex auto, uName NN, uDescription, uEditorStrictness INT NN (CodabixScriptStrictnessLevel), uScriptState INT NN
//         (enabled 0/1), uCurrentScriptState INT NN (CodabixScriptState), uSourceScript TEXT NN (the draft), uCompiledSourceScript,
//         uCompiledScript, uCompiledScriptDeclaration, uCompiledScriptSourceMap, uScriptLog (TEXT; the configurator's Script.scriptLog), uRevision BIGINT NN
//         (sequence 'ScriptRevision'), uIsDeleted NN, audit)   [ScriptRepository: Engine/Scripts/StringLookup.ScriptRepository.cs;
//         the engine's StringLookup must be declared `internal static partial class`]
//  tNotification (uIndex auto, uNode BIGINT NN, uCondition BIGINT, uCreationTimestamp DATETIME NN, uHeader TEXT, uBody TEXT,
//         uIsDeleted NN, audit)
//  tCondition (uIndex auto, uName NN, uIsDeleted NN, audit)
//  sequences (DbCommandExtensions.GetNextSequenceValue): MySQL table btm_key (key_name VARCHAR(255) PK, next_high BIGINT NN);
//      SQLite table "seq_<name>" (seq INTEGER PRIMARY KEY, made on first use); MSSQL SEQUENCE "<name>" AS BIGINT and the table
//      function fn_get_sequence_range (not shipped: T-SQL functions cannot draw sequence values; only count = 1 works on MSSQL).
//      Names in use: 'ScriptRevision'. (MSSQL: the login columns of tUser are not UNIQUE there, the session SET options forbid
//      the filtered indexes that would allow several NULLs.)
// The scripts: Codabix.Engine/Resources/Schema.<LocalSqlite|MySql|Mssql>[.History].sql and
//  Schema.HistoryTable<V1|V2>.<Create|Drop>.<mode>.sql, embedded as "Beltanix.Engine.Resources.<file name>".
//
// HISTORY DATABASE (codabixhistorydb.db / SqlHistoryDatabaseName, which falls back to SqlDatabaseName)
//  <value columns> = uSequence BIGINT NN, uCategory INT NN (CodabixNodeValueCategory), uValueType BIGINT NN (tType.uIndex, 0 = none),
//         uValue TEXT NN (the value as text), uStatusCode INT NN (CodabixNodeValueStatusCode), uStatusText VARCHAR(2048),
//         uTimestamp DATETIME NN (value time, UTC), uTimestampTicks BIGINT NN (the same as DateTime.Ticks, exact),
//         uServerTimestamp DATETIME NN (time stored), uServerTimestampTicks BIGINT NN
//      (written by DbCommandPipeline, modules/Codabix.Engine/Data/History: a null value is stored as uValue '', no type as uValueType 0)
//  tHistorySchema (uVersion BIGINT NN)  -- one row (54); marks an initialized history database in both history modes
//  HistoryValues (uIndex auto, uNode BIGINT NN, <value columns>, audit)   -- CodabixHistoryValueMode.Default (one table);
//      index (uNode, uTimestampTicks)
//  NodeHistoryValue_<nodeId> (uIndex auto, <value columns>, audit)        -- CodabixHistoryValueMode.TablePerNode;
//      index (uTimestampTicks); made/dropped with Database.DeleteTypeRecords(cmd, nodeId) / DeleteOtherTypeRecords(cmd, nodeId)
//      (Database.PerNodeHistoryValueTablePrefix = HistoryValueTablePrefix = NodeHistoryValuesTableName = "NodeHistoryValue_")
//
// Callers to repoint at these names (first-commit clear text): Database.cs codabix_user -> tUser (edb, done);
//  CodabixEngine.ResetAdminPassword "User(Password, PasswordSalt, Admin<>0)" -> tUser(uLoginPassword, uLoginSalt, uIndex = 1);
//  CodabixEngine.ClearHistoryValues "HistoryValues-"+id -> Database.PerNodeHistoryValueTablePrefix + id ("HistoryValues" stays).
// DbConfig [Datasource]/Key/DBKey names are the configurator's names: table = "t" + name (User -> tUser, Usergroup -> tUserGroup,
//  ScriptPlugin/Script -> tScript, Node -> tNode, Notification -> tNotification, Condition -> tCondition),
//  column = "u" + key (firstname -> uFirstName ...; SQL column names are case-insensitive, table names are not in MySQL on Linux),
//  join tables NodeUserGroup(NodeID, UserGroupID) -> tNode_UserGroup(uNode, uUserGroup),
//  UserUserGroup(UserID, UserGroupID) -> tUser_UserGroup(uUser, uUserGroup).
// Backup SchemaRegistry (Codabix.Engine): its tables map onto the tables above (tType, tTypeMember, tNode, tNodeValue, tSecurityKey, ...;
//  the history entry is HistoryValues).
// ============================================================================================================

internal static partial class StringTable
{
    private static readonly (int, string)[] DatabaseStrings =
    {
        // shared fragments (also read by other areas)
        (-1202363340, "SELECT "),
        (-1202386104, " "),
        (-1202386014, ","),
        (-1202377053, ", "),
        (-1202380355, " ("),
        (-1202380220, ")"),
        (-1202362673, ")"),
        (-1202378697, ");"),
        (-1202377176, ") VALUES ("),
        (-1202379972, "."),
        (-1202379980, " at "),
        (-1202376818, "@Index"),
        (-1202378043, "uNode"),
        (-1202380255, "loginname"),
        (-1202380272, "value"),

        // schema upgrade messages (Database.upgradeMessages / CreateEngineDatabaseUpgradeRequiredException)
        (-1202374645, "database schema 53"),
        (-1202374611, "database schema 52"),
        (-1202374437, "database schema 51"),
        (-1202374401, "database schema 50"),
        (-1202374505, "database schema 49"),
        (-1202374471, "database schema 48"),
        (-1202374285, "database schema 45"),
        (-1202385855, "created by "),
        (-1202385847, ", "),

        // upgrade steps 46..53: the schemas before 54 are not part of the checkout (see Database.Members.cs)
        (-1202374274, ""), (-1202373911, ""), (-1202373976, ""), (-1202373846, ""), (-1202373549, ""),
        (-1202373364, ""), (-1202373004, ""), (-1202373067, ""), (-1202372962, ""), (-1202372780, ""),
        (-1202372679, ""), (-1202388643, ""), (-1202388449, ""), (-1202388237, ""),
        (-1202388292, ""), (-1202387998, ""), (-1202388059, ""), (-1202387869, ""),

        // embedded schema scripts: Beltanix.Engine.Resources.Schema.<LocalSqlite|MySql|Mssql>[.History].sql and
        // Beltanix.Engine.Resources.Schema.HistoryTable<V1|V2>.<Create|Drop>.<LocalSqlite|MySql|Mssql>.sql (V1: HistoryValues, V2: per node)
        (-1202387692, "Schema."),
        (-1202387644, "HistoryTable"),
        (-1202387605, "."),
        (-1202387588, "Create"),
        (-1202387597, "Drop"),
        (-1202384298, "Schema."),
        (-1202384310, "Mssql"),
        (-1202384449, "LocalSqlite"),
        (-1202382465, ".History.sql"),
        (-1202360750, "%NODEID%"),

        // MySQL / MSSQL sessions and databases
        (-1202387243, "SET SESSION sql_mode = 'ANSI_QUOTES,NO_BACKSLASH_ESCAPES,STRICT_TRANS_TABLES,NO_ENGINE_SUBSTITUTION', "),
        (-1202387123, "SESSION time_zone = '+00:00', "),
        (-1202387084, "SESSION autocommit = 1, "),
        (-1202387158, "SESSION innodb_lock_wait_timeout = "),
        (-1202387047, "Database:"),
        (-1202387032, " Could not set"),
        (-1202387010, " max_allowed_packet"),
        (-1202386839, " to 1 GiB;"),
        (-1202386903, " writing large values may fail."),
        (-1202386715, "Error: "),
        (-1202386690, "CREATE DATABASE "),
        (-1202386795, " CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;\n"),
        (-1202386605, "ALTER DATABASE "),
        (-1202386585, " CHARACTER SET "),
        (-1202386550, "Microsoft SQL Server version "),
        (-1202386516, " (2014) or later is required"),
        (-1202386365, "; the connected server has version "),
        (-1202386323, "CREATE DATABASE "),
        (-1202386430, ";\nALTER DATABASE "),
        (-1202386406, " SET ALLOW_SNAPSHOT_ISOLATION ON;"),
        (-1202386378, "SELECT compatibility_level, is_auto_create_stats_on FROM sys.databases WHERE name = @DatabaseName;"),
        (-1202386268, "@DatabaseName"),
        (-1202386096, "SET COMPATIBILITY_LEVEL = "),
        (-1202386023, "tcp:"),
        (-1202385615, " Opened the SQLite database '"),
        (-1202385514, " Connecting to Microsoft SQL Server"),
        (-1202385343, "."),
        (-1202385334, " Connected to Microsoft SQL Server"),
        (-1202385405, " version "),
        (-1202385389, " Connecting to the MySQL server "),
        (-1202385215, ":"),
        (-1202385207, "."),
        (-1202385197, " Connected to the "),
        (-1202385265, " server"),
        (-1202385252, "The generated ID exceeds the largest safe integer (2^53 - 1)."),
        (-1202360943, "MariaDB"),
        (-1202360930, " or later is required"),
        (-1202360912, "; the connected server is "),
        (-1202360865, "constraint failed"),

        // history tables (HistoryValues / NodeHistoryValue_<nodeId>)
        (-1202385776, "SELECT "),
        (-1202385760, "1 FROM "),
        (-1202385599, "\"HistoryValues\""),
        (-1202385580, " WHERE 1 = 0"),
        (-1202385663, " LIMIT 0"),
        (-1202360731, "NodeHistoryValue_"),
        (-1202381562, "SELECT * FROM \"HistoryValues\" ORDER BY uNode, uIndex;"),
        (-1202374833, "uIndex"),
        (-1202381214, "INSERT INTO \"NodeHistoryValue_"),
        (-1202381303, "\" ("),
        (-1202381293, "uIndex, "),
        (-1202381278, "uSequence, "),
        (-1202381249, "uCategory, "),
        (-1202381100, "uValueType, "),
        (-1202381074, "uValue, "),
        (-1202381182, "uStatusCode, "),
        (-1202381159, "uStatusText, "),
        (-1202381136, "uTimestamp, "),
        (-1202380976, "uTimestampTicks, "),
        (-1202380937, "uServerTimestamp, "),
        (-1202381039, "uServerTimestampTicks, "),
        (-1202377293, "uModifiedBy, "),
        (-1202377138, "uModifiedAt, "),
        (-1202377109, "uCreatedBy, "),
        (-1202377206, "uCreatedAt"),
        (-1202381010, "@Index, "),
        (-1202380994, "@Sequence, "),
        (-1202380840, "@Category, "),
        (-1202380818, "@ValueType, "),
        (-1202380919, "@Value, "),
        (-1202380902, "@StatusCode, "),
        (-1202380882, "@StatusText, "),
        (-1202364346, "@Timestamp, "),
        (-1202364313, "@TimestampTicks, "),
        (-1202364405, "@ServerTimestamp, "),
        (-1202364382, "@ServerTimestampTicks, "),
        (-1202364224, "@ModifiedBy, "),
        (-1202364196, "@ModifiedAt, "),
        (-1202364170, "@CreatedBy, "),
        (-1202364266, "@CreatedAt"),
        (-1202364235, "@Sequence"),
        (-1202364087, "@Category"),
        (-1202364071, "@ValueType"),
        (-1202364054, "@Value"),
        (-1202364039, "@StatusCode"),
        (-1202364153, "@StatusText"),
        (-1202364135, "@Timestamp"),
        (-1202364112, "@TimestampTicks"),
        (-1202363954, "@ServerTimestamp"),
        (-1202363933, "@ServerTimestampTicks"),
        (-1202363909, "@ModifiedBy"),
        (-1202364015, "@ModifiedAt"),
        (-1202363995, "@CreatedBy"),
        (-1202363969, "@CreatedAt"),
        (-1202363817, "uSequence"),
        (-1202363800, "uCategory"),
        (-1202363783, "uValueType"),
        (-1202363893, "uValue"),
        (-1202363881, "uStatusCode"),
        (-1202363870, "uStatusText"),
        (-1202363851, "uTimestamp"),
        (-1202363699, "uTimestampTicks"),
        (-1202363672, "uServerTimestamp"),
        (-1202363654, "uServerTimestampTicks"),
        (-1202363757, "uModifiedBy"),
        (-1202363738, "uModifiedAt"),
        (-1202363717, "uCreatedBy"),
        (-1202363566, "uCreatedAt"),
        (-1202363541, "INSERT INTO \"HistoryValues\" (uIndex, uNode, uSequence, uCategory, uValueType, uValue, uStatusCode, uStatusText, uTimestamp, uTimestampTicks, uServerTimestamp, uServerTimestampTicks, uModifiedBy, uModifiedAt, uCreatedBy, uCreatedAt) VALUES (@Index, @Node, @Sequence, @Category, @ValueType, @Value, @StatusCode, @StatusText, @Timestamp, @TimestampTicks, @ServerTimestamp, @ServerTimestampTicks, @ModifiedBy, @ModifiedAt, @CreatedBy, @CreatedAt);"),
        (-1202377800, "@Node"),
        (-1202363198, " FROM \"NodeHistoryValue_"),
        (-1202363168, "\""),
        (-1202363157, " ORDER BY uIndex;"),

        // UpgradeProjectDatabases: table checks, seed rows, version
        (-1202385119, "Opening the project databases..."),
        (-1202384922, "The project databases could not be opened."),
        (-1202384819, "SELECT 1 FROM \"tManagedVariable\" WHERE 1 = 0;"),
        (-1202384785, "SELECT OBJECT_ID(N'tHistorySchema', N'U');"),
        (-1202384873, "SELECT uVersion FROM \"tHistorySchema\";"),
        (-1202384681, "SELECT 1 FROM \"tHistorySchema\" WHERE 1 = 0;"),
        (-1202384644, "The tables of the project databases are missing (the project directory holds no initialized project)."),
        (-1202384638, "Creating the project databases..."),
        (-1202384491, "Creating the tables of the main database."),
        (-1202382515, "Creating the tables of the history database."),
        (-1202384263, "SET IDENTITY_INSERT \"tUser\" ON;"),
        (-1202384352, "INSERT INTO \"tUser\" (uIndex, uFirstName, uLastName, uLoginName, uLoginEmail, uLoginPhone, uLoginPassword, uLoginSalt, uIsDeleted, "),
        (-1202384110, "uModifiedBy, uCreatedBy, uModifiedAt, uCreatedAt) VALUES (-1, 'Anonymous', '', NULL, NULL, NULL, @LoginPassword, @LoginSalt, 0, 1, 1, "),
        (-1202383899, ");"),
        (-1202376118, "@LoginPassword"),
        (-1202383998, "@LoginSalt"),
        (-1202383978, "SET IDENTITY_INSERT \"tUser\" OFF;"),
        (-1202383808, "SET IDENTITY_INSERT \"tUser\" ON;"),
        (-1202383769, "DELETE FROM \"tUser_UserGroup\" WHERE uUser = @User;"),
        (-1202383492, "DELETE FROM \"tUser_UserGroup\" WHERE uUser = @User; "),
        (-1202378546, "@User"),
        (-1202383327, "SET IDENTITY_INSERT \"tUser\" OFF;"),
        (-1202383161, "admin"),
        (-1202383152, "INSERT INTO \"tUser\" (uIndex, uFirstName, uLastName, uLoginName, uLoginEmail, uLoginPhone, uLoginPassword, uLoginSalt, uIsDeleted, uModifiedBy, uCreatedBy, uModifiedAt, uCreatedAt) VALUES (1, 'Administrator', '', 'admin', NULL, NULL, @AdminPassword, @AdminSalt, 0, 1, 1, "),
        (-1202382893, ", "),
        (-1202382881, "@AdminPassword"),
        (-1202382863, "@AdminSalt"),
        (-1202382969, "SET IDENTITY_INSERT \"tNode\" ON;"),
        (-1202382927, "INSERT INTO \"tNode\" (uIndex, uUUID, uParent, uPosition, uVirtualLinkDestination, uName, uDisplayName, uDescription, uType, uValueType, uIsDeleted, uPath, uLocation, uPathType, uUnit, uHistoryOptions, uHistoryInterval, uMaxValueAge, uHistoryResolution, uMaxHistoryValues, uMaxHistoryAge, uMinValue, uMaxValue, uHysteresis, uScalingFactor, uScalingOffset, uFormat, uToken, uReadPropertyAccess, uWritePropertyAccess, uOperationAccess, uModifiedBy, uCreatedBy, uModifiedAt, uCreatedAt) VALUES (1, '5a2f9628-1b99-44de-9b4c-697fc2d03285', NULL, 0, NULL, 'Nodes', 'Nodes', '', 0, NULL, 0, NULL, NULL, NULL, NULL, 0, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 0, 0, 0, 1, 1, "),
        (-1202382797, "SET IDENTITY_INSERT \"tNode\" OFF;"),
        (-1202382628, "INSERT INTO \"tManagedVariable\" (uName, StoredValueAsInteger, uModifiedAt, uCreatedAt) VALUES ('Codabix.Ext.Platform.Variables.Basic.DatabaseVersion', 54, "),
        (-1202382575, "SELECT StoredValueAsInteger FROM \"tManagedVariable\" WHERE uName = 'Codabix.Ext.Platform.Variables.Basic.DatabaseVersion';"),
        (-1202382533, "UPDATE \"tManagedVariable\" SET StoredValueAsInteger = StoredValueAsInteger WHERE uName = 'Codabix.Ext.Platform.Variables.Basic.DatabaseVersion';"),
        (-1202382354, "The version of the project database could not be read."),
        (-1202382217, "The project database is too old to be upgraded (database schema older than 45)."),
        (-1202382192, "The selected project was created with a newer version of Codabix. Please upgrade to the latest version."),
        (-1202381954, "Upgrading the database schema from version "),
        (-1202382034, " to "),
        (-1202381885, "Upgrading the project database..."),
        (-1202381748, "UPDATE \"tManagedVariable\" SET StoredValueAsInteger = "),
        (-1202381703, "Upgrading the project database to version "),
        (-1202381793, " failed"),
        (-1202381786, "."),
        (-1202381621, "Converting the history database to the configured history value mode."),
        (-1202381578, "Converting the history database..."),

        // types and type members (tType / tTypeMember); upsert fragments shared with tSecurityKey
        (-1202363240, "MERGE INTO \"tType\" AS t USING (SELECT @Index AS uIndex) AS s ON t.uIndex = s.uIndex WHEN NOT MATCHED THEN INSERT (uIndex, uIsDeleted, uName, uDisplayName, uDescription, uFullName, uTypeCode, uLength, uArrayDimensions, uIsValueRestricted, uValidationExpression, uDefaultValue, uModifiedBy, uCreatedBy, uModifiedAt, uCreatedAt) VALUES ("),
        (-1202363138, "INSERT INTO \"tType\" (uIndex, uIsDeleted, uName, uDisplayName, uDescription, uFullName, uTypeCode, uLength, uArrayDimensions, uIsValueRestricted, uValidationExpression, uDefaultValue, uModifiedBy, uCreatedBy, uModifiedAt, uCreatedAt) VALUES ("),
        (-1202363082, "@Index, 0, @Name, @DisplayName, @Description, @FullName, @TypeCode, @Length, @ArrayDimensions, @IsValueRestricted, @ValidationExpression, NULL, 1, 1, "),
        (-1202362688, ", "),
        (-1202362730, " WHEN MATCHED THEN UPDATE SET "),
        (-1202362631, " ON DUPLICATE KEY UPDATE "),
        (-1202362666, " ON CONFLICT (uIndex) DO UPDATE SET "),
        (-1202362694, "uIsDeleted = 0, uName = @Name, uDisplayName = @DisplayName, uDescription = @Description, uFullName = @FullName, uTypeCode = @TypeCode, uLength = @Length, uArrayDimensions = @ArrayDimensions, uIsValueRestricted = @IsValueRestricted, uValidationExpression = @ValidationExpression, uModifiedBy = 1, uModifiedAt = "),
        (-1202377046, "@Name"),
        (-1202362468, "@DisplayName"),
        (-1202362447, "@Description"),
        (-1202362302, "@FullName"),
        (-1202362286, "@TypeCode"),
        (-1202362270, "@Length"),
        (-1202362256, "@ArrayDimensions"),
        (-1202362366, "@IsValueRestricted"),
        (-1202362339, "@ValidationExpression"),
        (-1202362311, "INSERT INTO \"tTypeMember\" ("),
        (-1202362152, "uType, "),
        (-1202362132, "uName, "),
        (-1202362114, "uDisplayName, "),
        (-1202362215, "uDescription, "),
        (-1202362192, "uFieldType, "),
        (-1202362038, "uModifiedBy, uModifiedAt, "),
        (-1202362012, "uCreatedBy, uCreatedAt"),
        (-1202362109, "@Type, "),
        (-1202362092, "@Name, "),
        (-1202362073, "@DisplayName, "),
        (-1202362049, "@Description, "),
        (-1202361897, "@FieldType, "),
        (-1202377066, "1, "),
        (-1202361874, ");"),
        (-1202361864, "@Type"),
        (-1202361978, "@FieldType"),
        (-1202361957, "The field type of a struct type member has no identifier."),
        (-1202361763, "UPDATE \"tType\" SET uDefaultValue = @DefaultValue WHERE uIndex = @Index;"),
        (-1202361816, "@DefaultValue"),
        (-1202361794, "uIndex IN ("),
        (-1202361650, "uIndex >= @MinIndex"),
        (-1202361625, "uIndex, "),
        (-1202361609, "uTypeCode"),
        (-1202361715, " FROM "),
        (-1202361703, "\"tType\""),
        (-1202361685, " WHERE "),
        (-1202361674, "("),
        (-1202378707, "1 = 1"),
        (-1202361534, "uIsDeleted = 0"),
        (-1202361510, ") AND "),
        (-1202361495, "@MinIndex"),
        (-1202361482, "uTypeCode"),
        (-1202361593, "uType, "),
        (-1202377230, "uName, "),
        (-1202361574, "uDisplayName, "),
        (-1202361548, "uDescription, "),
        (-1202361394, "uFieldType, "),
        (-1202361373, "uValue"),
        (-1202361350, "\"tTypeMember\""),
        (-1202361454, "uType IN ("),
        (-1202361430, " ORDER BY uType, uIndex;"),
        (-1202361269, "uType"),
        (-1202376869, "uName"),
        (-1202361258, "uDisplayName"),
        (-1202361240, "uDescription"),
        (-1202361222, "uFieldType"),
        (-1202377250, "uTypeCode, "),
        (-1202361332, "uFullName, "),
        (-1202361307, "uLength, "),
        (-1202361286, "uArrayDimensions, "),
        (-1202361135, "uIsValueRestricted, "),
        (-1202361112, "uDefaultValue, "),
        (-1202361208, "uValidationExpression, "),
        (-1202361171, "uIsDeleted"),
        (-1202361015, "uIndex IN ("),
        (-1202360996, "uArrayDimensions"),
        (-1202360977, "uIsValueRestricted"),
        (-1202361081, "uDefaultValue"),
        (-1202361062, "uValidationExpression"),
        (-1202361033, "uFullName"),
        (-1202360892, "uLength"),
        (-1202360877, " IN ("),

        // security keys (tSecurityKey)
        (-1202360707, "SELECT uKeyData "),
        (-1202360811, "FROM \"tSecurityKey\" "),
        (-1202360784, "WHERE uIndex = "),
        (-1202360636, "uKeyData"),
        (-1202360587, "MERGE INTO \"tSecurityKey\" AS t USING (SELECT @Index AS uIndex) AS s ON t.uIndex = s.uIndex WHEN NOT MATCHED THEN INSERT (uIndex, uKeyData, uModifiedAt, uCreatedAt) VALUES ("),
        (-1202360622, "INSERT INTO \"tSecurityKey\" (uIndex, uKeyData, uModifiedAt, uCreatedAt) VALUES ("),
        (-1202360552, "@Index, @KeyData, "),
        (-1202360437, ")"),
        (-1202360427, "uKeyData = @KeyData;"),
        (-1202360395, "@KeyData"),
    };
}
