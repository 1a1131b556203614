/*
 * Holds the names of two environment variables, one for the project directory and one for the
 * install directory.
 */
namespace Codabix.Environment
{
    public static class CodabixEnvironmentVariables
    {
        public const string ProjectDirectory = "CodabixProjectDir";
    
        public const string InstallDirectory = "CodabixInstallDir";
    }
}
