/// <summary>
/// The plugin's status texts.
/// </summary>
internal static class Resources
{
    internal static class FileServer
    {
        internal const string Message_FileServerRunning = "Running";
    }
}
