namespace Codabix.NodeConfiguration
{
    internal static class CodexNodeConfigurationResources
    {
        public static string UnexpectedContextMenucodexNodeLockMode => "Context menu actions can only be registered or unregistered while the node service is locked in ReadWrite mode.";

        public static string CodexContextMenuDownloadResultInvalidArguments => "Exactly one of byteContent and stringUtf8Content must be specified.";
    }
}
