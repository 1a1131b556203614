using System.Linq;
using Codabix;
using Codabix.LicenseModel;
using Codabix.Plugin;
using Lorvirix.Licensing;

namespace Codabix.ScriptInterfacePlugin
{
    /// <summary>
    /// The script interface plugin: runs the project's scripts (stored by the engine's script service) in JavaScript sessions.
    /// </summary>
    [CodabixPlugin("{6B1F0C52-3A8E-4F0B-9D7A-2C5E8B9A4D11}")]
    public class Plugin : CodabixPlugin
    {
        private PluginServiceHost serviceHost;

        public Plugin(ICodabixPluginHost host)
            : base(host, null)
        {
            // the engine constructs its plugins while it starts: the configurator's Script datasource is on from then
            Codabix.Engine.CodabixEngine.EnableScriptManager();
        }

        protected override void StartCore()
        {
            serviceHost = new PluginServiceHost(Host);
            serviceHost.Start(Host.GetServices<ICodabixScriptService>().First(), Host.DataDirectory);
        }

        protected override void StopCore()
        {
            serviceHost?.Stop();
            serviceHost = null;
        }

        protected override LicenseCodeParameters GetFallbackLicenseParameters(bool canUseEvaluationParameters)
        {
            return new LicenseCodeParameters();
        }
    }
}
