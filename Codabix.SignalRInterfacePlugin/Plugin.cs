/*
 * Registers the plugin with the host and resolves the node and user services when it is
 * constructed. It creates one HubConnectionManager and publishes itself through a static Instance,
 * which hubs read to get those services. It lists SignalRHandler as its entity type and always
 * reports a valid license.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Interface;
using Codabix.LicenseModel;
using Codabix.Plugin;
using Codabix.SignalRInterfacePlugin.Hubs;

namespace Codabix.SignalRInterfacePlugin
{
    [CodabixPlugin("{C89C7D38-4D78-4744-9163-334BD652D4A1}")]
    public class Plugin : CodabixPlugin, ICodabixInterfaceProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
    {
        private static Plugin? instance = null;

        private readonly ICodabixNodeService nodeService;
        private readonly ICodabixUserService userService;
        private readonly HubConnectionManager connectionManager;
        private bool handlerWasStarted;

        internal static Plugin? Instance => instance;

        internal ICodabixNodeService NodeService => this.nodeService;

        internal ICodabixUserService UserService => this.userService;

        internal HubConnectionManager ConnectionManager => this.connectionManager;

        internal bool HandlerWasStarted { get => this.handlerWasStarted; set => this.handlerWasStarted = value; }

        public Plugin(ICodabixPluginHost host) : base(host, null)
        {
            // First() throws if the host offers no such service, so construction fails without it.
            this.nodeService = host.GetServices<ICodabixNodeService>().First();
            this.userService = host.GetServices<ICodabixUserService>().First();
            this.connectionManager = new HubConnectionManager();
            // Each newly constructed Plugin replaces the static instance that hubs read.
            Plugin.instance = this;
        }

        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            // Makes SignalRHandler known to the host as an entity type of this plugin.
            yield return typeof(SignalRHandler);
        }

        protected override CodabixLicenseStates GetLicenseState()
        {
            return CodabixLicenseStates.Valid;
        }
    }
}
