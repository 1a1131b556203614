using Beltanix.EntityModel;
using Beltanix.EntityModel.Modules;
using Beltanix.EntityModel.Modules.Interface;
using Beltanix.LicenseModel;
using Beltanix.Plugin;
using Beltanix.SignalRInterfacePlugin.Hubs;

namespace Beltanix.SignalRInterfacePlugin
{
    [BeltanixPlugin("{C89C7D38-4D78-4744-9163-334BD652D4A1}")]
    public class Plugin : BeltanixPlugin, IBeltanixInterfaceProvider, IBeltanixModuleProvider, IBeltanixEntityTypeProvider
    {
        private static Plugin? instance = null;

        private readonly IBeltanixNodeService nodeService;
        private readonly IBeltanixUserService userService;
        private readonly HubConnectionManager connectionManager;
        private bool handlerWasStarted;

        internal static Plugin? Instance => instance;

        internal IBeltanixNodeService NodeService => this.nodeService;

        internal IBeltanixUserService UserService => this.userService;

        internal HubConnectionManager ConnectionManager => this.connectionManager;

        internal bool HandlerWasStarted { get => this.handlerWasStarted; set => this.handlerWasStarted = value; }

        public Plugin(IBeltanixPluginHost host) : base(host, null)
        {
            this.nodeService = host.GetServices<IBeltanixNodeService>().First();
            this.userService = host.GetServices<IBeltanixUserService>().First();
            this.connectionManager = new HubConnectionManager();
            Plugin.instance = this;
        }

        IEnumerable<Type> IBeltanixEntityTypeProvider.GetTypes()
        {
            yield return typeof(SignalRHandler);
        }

        protected override BeltanixLicenseStates GetLicenseState()
        {
            return BeltanixLicenseStates.None;
        }
    }
}
