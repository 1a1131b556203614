using System.Collections.Generic;

/// <summary>
/// The string table of the backup and restore classes (the obfuscator's encrypted strings of the backup classes): each id maps to the string its
/// caller needs. <see cref="kz"/> and <see cref="Get"/> read the same table.
/// Table and column names are the engine's schema (Codabix.Engine/StringTable.Database.cs); the XML names are the layout of
/// the <c>.cbx</c> archive, written by <see cref="ZipBackupWriter"/>/<see cref="XmlRecordWriter"/> and read by <see cref="BackupArchiveReader"/>:
/// <code>
/// index.xml        &lt;index version timestamp(UTC ticks) description(engine version) options(scan options)&gt;
///                    &lt;settings path security/&gt; &lt;metadata path/&gt; &lt;files&gt;&lt;file name="dir/file"/&gt;...&lt;/files&gt;
///                  &lt;/index&gt;
/// project.cbxproj, project.cbxkeys (settings and their password key), files/dir/file (project files)
/// database/metadata.xml   &lt;metadata&gt;&lt;database path="database/databases.xml"/&gt;&lt;tableIndex&gt;&lt;table name path/&gt;...&lt;/tableIndex&gt;&lt;/metadata&gt;
/// database/databases.xml  &lt;databases&gt;&lt;database databaseKind name value/&gt;...&lt;/databases&gt;   (sequence values)
/// database/tables/N.xml   &lt;table databaseKind tableName&gt;&lt;columns&gt;&lt;column name type/&gt;...&lt;/columns&gt;
///                           &lt;data&gt;&lt;row&gt;&lt;uValue name value/&gt;...&lt;/row&gt;...&lt;/data&gt;&lt;/table&gt;   (no value attribute: NULL)
/// </code>
/// </summary>
internal static partial class StringLookup
{
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        // archive entries, XML element and attribute names
        [-374816057] = "index.xml",
        [-374816094] = "index",
        [-374816078] = "version",
        [-374815930] = "timestamp",
        [-374815915] = "description",
        [-374815887] = "options",
        [-374815969] = "settings",
        [-374815967] = "security",
        [-374816290] = "metadata",
        [-374815793] = "files",
        [-374815781] = "file",
        [-374808614] = "/",
        [-374808667] = "database",
        [-374816367] = "databases",
        [-374816259] = "tableIndex",
        [-374816370] = "table",
        [-374816192] = "tableName",
        [-374816351] = "databaseKind",
        [-374816286] = "path",
        [-374816358] = "name",
        [-374816332] = "value",
        [-374816176] = "columns",
        [-374816158] = "column",
        [-374816129] = "type",
        [-374816246] = "data",
        [-374816252] = "row",

        // messages
        [-374816239] = "The backup stream must support seeking.",
        [-374816041] = "Not a backup file. Could not find data index.",

        // tables (main database, then the history database) and sequences
        [-374809297] = "tSecurityKey",
        [-374809111] = "tUser",
        [-374809206] = "tUserGroup",
        [-374809171] = "tUser_UserGroup",
        [-374809144] = "tTypeMember",
        [-374809545] = "tNode",
        [-374809452] = "tNode_UserGroup",
        [-374809416] = "tNodeValue",
        [-374809358] = "HistoryValues",
        [-374808989] = "ScriptRevision",

        // columns shared by the tables
        [-374810787] = "uIndex",
        [-374810673] = "uIsDeleted",
        [-374812421] = "uModifiedBy",
        [-374810725] = "uModifiedAt",
        [-374812532] = "uCreatedBy",
        [-374810706] = "uCreatedAt",
        [-374812523] = "uName",
        [-374812336] = "uDisplayName",
        [-374812314] = "uDescription",

        // tSecurityKey, tUser, tUser_UserGroup, tNode_UserGroup
        [-374812559] = "uKeyData",
        [-374810760] = "uFirstName",
        [-374810872] = "uLastName",
        [-374812629] = "uLoginName",
        [-374812613] = "uLoginEmail",
        [-374812472] = "uLoginPhone",
        [-374810651] = "uLoginPassword",
        [-374812461] = "uLoginSalt",
        [-374812345] = "uUser",
        [-374812495] = "uUserGroup",

        // tType, tTypeMember
        [-374812300] = "uFullName",
        [-374812409] = "uTypeCode",
        [-374812394] = "uLength",
        [-374812381] = "uArrayDimensions",
        [-374812368] = "uIsValueRestricted",
        [-374812200] = "uValidationExpression",
        [-374812185] = "uDefaultValue",
        [-374812280] = "uType",
        [-374812271] = "uFieldType",

        // tNode
        [-374812249] = "uUUID",
        [-374812669] = "uParent",
        [-374812238] = "uPosition",
        [-374812095] = "uVirtualLinkDestination",
        [-374809283] = "uType",
        [-374812080] = "uValueType",
        [-374812058] = "uPath",
        [-374812046] = "uLocation",
        [-374812151] = "uPathType",
        [-374812130] = "uUnit",
        [-374812119] = "uHistoryOptions",
        [-374812097] = "uHistoryInterval",
        [-374811967] = "uMaxValueAge",
        [-374811926] = "uHistoryResolution",
        [-374811918] = "uMaxHistoryValues",
        [-374812027] = "uMaxHistoryAge",
        [-374811991] = "uMinValue",
        [-374811976] = "uMaxValue",
        [-374811829] = "uHysteresis",
        [-374811816] = "uScalingFactor",
        [-374811796] = "uScalingOffset",
        [-374811792] = "uFormat",
        [-374811889] = "uToken",
        [-374811880] = "uReadPropertyAccess",
        [-374811870] = "uWritePropertyAccess",
        [-374811701] = "uOperationAccess",

        // the value columns of tNodeValue and HistoryValues (uValue is also the XML element of a row value)
        [-374813496] = "uNode",
        [-374813074] = "uSequence",
        [-374813452] = "uCategory",
        [-374812283] = "uValue",
        [-374813171] = "uStatusCode",
        [-374813154] = "uStatusText",
        [-374813507] = "uTimestamp",
        [-374813137] = "uTimestampTicks",
        [-374812984] = "uServerTimestamp",
        [-374812962] = "uServerTimestampTicks",
    };

    internal static string kz(int id) => strings[id];

    internal static string Get(int id) => strings[id];
}
