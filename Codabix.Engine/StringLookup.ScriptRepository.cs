#if CODABIX_ENGINE
using System.Collections.Generic;

// The string table of ScriptRepository (StringLookup.beb) on the engine's side; the SQL uses the tScript table of the
// engine's schema (see StringTable.Database.cs). The script interface plugin has its own StringLookup.
internal static partial class StringLookup
{
    private static readonly Dictionary<int, string> scriptRepositoryStrings = new()
    {
        // GetScripts
        [2120456319] = "SELECT uIndex, uName, uDescription, uEditorStrictness, uScriptState, uCurrentScriptState",
        [2120456438] = ", uSourceScript, uCompiledSourceScript",
        [2120456482] = " FROM \"tScript\" WHERE uIsDeleted = 0",
        [2120456547] = " AND (uIndex = @Index",
        [2120456560] = " AND (1 = 1",
        [2120456582] = ");",
        [2120456591] = "@Index",
        [2120456597] = "uSourceScript",
        [2120456621] = "uCompiledSourceScript",
        [2120456632] = "uIndex",
        [2120456641] = "uName",
        [2120456660] = "uDescription",
        [2120456674] = "uEditorStrictness",
        [2120457734] = "uScriptState",
        [2120457748] = "uCurrentScriptState",

        // CreateScript
        [2120457773] = "ScriptRevision",
        [2120457788] = "INSERT INTO \"tScript\" (",
        [2120457819] = "uName, ",
        [2120457847] = "uDescription, ",
        [2120457858] = "uEditorStrictness, ",
        [2120457880] = "uScriptState, ",
        [2120457924] = "uCurrentScriptState, ",
        [2120457946] = "uSourceScript, ",
        [2120457978] = "uCompiledSourceScript, ",
        [2120458001] = "uCompiledScript, ",
        [2120458044] = "uCompiledScriptDeclaration, ",
        [2120458065] = "uCompiledScriptSourceMap, ",
        [2120458105] = "uRevision, ",
        [2120458147] = "uIsDeleted, ",
        [2120458180] = "uModifiedBy, uModifiedAt, ",
        [2120458203] = "uCreatedBy, uCreatedAt",
        [2120458232] = ") VALUES (",
        [2120457242] = "@Name, ",
        [2120457259] = "@Description, ",
        [2120457277] = "@EditorStrictness, ",
        [2120457291] = "@ScriptState, ",
        [2120457312] = "0, ",
        [2120457359] = "@SourceScript, ",
        [2120457380] = "@CompiledSourceScript, ",
        [2120457415] = "@CompiledScript, ",
        [2120457437] = "@CompiledScriptDeclaration, ",
        [2120457467] = "@CompiledScriptSourceMap, ",
        [2120457503] = "@Revision, ",
        [2120457542] = "0, ",
        [2120457571] = "@User,",
        [2120457594] = " ",
        [2120457601] = ", ",
        [2120457622] = "@Name",
        [2120457626] = "@Description",
        [2120457641] = "@EditorStrictness",
        [2120457674] = "@ScriptState",
        [2120457689] = "@SourceScript",
        [2120457726] = "@CompiledSourceScript",
        [2120454666] = "@CompiledScript",
        [2120454692] = "@CompiledScriptDeclaration",
        [2120454725] = "@CompiledScriptSourceMap",
        [2120454756] = "@Revision",
        [2120454776] = "@User",

        // UpdateScript / DeleteScript
        [2120454793] = "uRevision",
        [2120454828] = "uCompiledScript",
        [2120454841] = "uCompiledScriptDeclaration",
        [2120454873] = "uCompiledScriptSourceMap",
        [2120454907] = "UPDATE \"tScript\" SET",
        [2120455119] = " uIsDeleted = 1, ",
        [2120454936] = "uModifiedAt = ",
        [2120454968] = "uModifiedBy = @User",
        [2120455021] = " WHERE uIndex = @Index AND uIsDeleted = 0;",
        [2120455071] = "The script with the id ",
        [2120455092] = " does not exist.",
    };

    internal static string beb(int id) => scriptRepositoryStrings[id];
}
#endif
