namespace Codabix
{
    public static class CodabixAssemblyInfo
    {
        public const string Version = "1.5.3";

        public const string VersionSuffix = "";

        public const string FileVersion = "1.5.3";

        public const string InformationalVersion = "1.5.3";
    }
}
