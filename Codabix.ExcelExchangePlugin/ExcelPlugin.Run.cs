namespace Codabix.ExcelExchangePlugin
{
    public partial class ExcelPlugin
    {
        /// <summary>
        /// A path that starts with an environment variable is taken as it is.
        /// </summary>
        private const string RelativeCodabixDevicePattern = "%";

        private const string CodabixProjectDirPattern = "%" + Codabix.Environment.CodabixEnvironmentVariables.ProjectDirectory + "%";

        private const string AppUserDataDirectoryName = "userdata";

        protected override void StartCore()
        {
            instance = this;
            base.StartCore();
        }
    }
}
