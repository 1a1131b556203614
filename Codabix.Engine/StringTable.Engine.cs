internal static partial class StringTable
{
    private static readonly (int, string)[] EngineStrings =
    {
        // CodabixEngine.StartEngine: the project sub-directories made besides "plugins" (CodabixProjectSettings' folder names;
        // the service log file is logs/service, and the logger does not make its directory)
        (-1202357400, "logs"),
        (-1202357383, "userdata"),

        // CodabixEngine.CreateRuntimeMessage: "<start> (<runtime messages: logging ...>):" + the diagnostics lines
        (-1202386006, "Codabix engine runtime starting"),
        (-1202356231, " ("),
        (-1202356344, "runtime messages: "),
        (-1202356299, "):"),
        (-1202356475, "Codabix Engine"),

        // CodabixEngine.RunThreadPoolMonitorThread
        (-1202356290, "The thread pool has not run a queued work item within 50 seconds; the engine process is not responsive."),

        // CodabixEngine.CreateNetworkResource: DOMAIN\user
        (-1202372270, "\\"),

        // CodabixEngine.ResetSecurityKeys: "DELETE ... IN (" + "1,2" + ");" (the table of StringTable.Database.cs)
        (-1202356972, "DELETE FROM \"tSecurityKey\" WHERE uIndex IN ("),

        // Commons.GenerateSecureTextID: 32 characters (5 bits) or all 64 (6 bits)
        (-1202375654, "abcdefghijklmnopqrstuvwxyz234567ABCDEFGHIJKLMNOPQRSTUVWXYZ0189-_"),

        // parameter names (Guard)
        (-1202370262, "entity"),
        (-1202380777, "name"),
        (-1202380759, "path"),
        (-1202380605, "context"),

        // CodabixPluginModule.PluginModuleStub.ToString
        (-1202380692, "Plugin Stub: "),
        (-1202380800, "D"),
    };
}
