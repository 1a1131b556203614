using Beltanix.EntityModel;
using Beltanix.EntityModel.Modules;
using Beltanix.EntityModel.Modules.Interface;
using Beltanix.LicenseModel;
using Beltanix.Plugin;
using Beltanix.RestInterfacePlugin.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Beltanix.RestInterfacePlugin
{
    [BeltanixPlugin("{59714404-6616-4A14-869B-EDF56E16FD0A}")]
    public class Plugin : BeltanixPlugin, IBeltanixInterfaceProvider, IBeltanixModuleProvider, IBeltanixEntityTypeProvider
    {
        private static Plugin instance;

        private readonly IBeltanixNodeService nodeService;
        private readonly IBeltanixUserService userService;
        private bool handlerWasStarted;

        public Plugin(IBeltanixPluginHost host)
            : base(host, null)
        {
            nodeService = host.GetServices<IBeltanixNodeService>().First();
            userService = host.GetServices<IBeltanixUserService>().First();

            instance = this;
        }

        public static Plugin Instance => instance;

        internal IBeltanixNodeService NodeService => nodeService;

        internal IBeltanixUserService UserService => userService;

        internal bool HandlerWasStarted { get => handlerWasStarted; set => handlerWasStarted = value; }

        IEnumerable<Type> IBeltanixEntityTypeProvider.GetTypes()
        {
            yield return typeof(RestHandler);
        }

        protected override BeltanixLicenseStates GetLicenseState()
        {
            return BeltanixLicenseStates.None;
        }
    }
}
