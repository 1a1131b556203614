/*
 * Plugin entry point that takes the first node and user services from the host and stores itself
 * in a static field. Other classes such as UsersController reach those services through
 * Plugin.Instance. It reports RestHandler as its only entity type and always returns a valid
 * license state.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Interface;
using Codabix.LicenseModel;
using Codabix.Plugin;
using Codabix.RestInterfacePlugin.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Codabix.RestInterfacePlugin
{
    [CodabixPlugin("{59714404-6616-4A14-869B-EDF56E16FD0A}")]
    public class Plugin : CodabixPlugin, ICodabixInterfaceProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
    {
        private static Plugin instance;

        private readonly ICodabixNodeService nodeService;
        private readonly ICodabixUserService userService;
        private bool handlerWasStarted;

        public Plugin(ICodabixPluginHost host)
            : base(host, null)
        {
            // First throws if the host registers no service of that type, so plugin construction
            // fails.
            nodeService = host.GetServices<ICodabixNodeService>().First();
            userService = host.GetServices<ICodabixUserService>().First();

            // Instance stays null until the host constructs the plugin, and a later construction
            // replaces it.
            instance = this;
        }

        public static Plugin Instance => instance;

        internal ICodabixNodeService NodeService => nodeService;

        internal ICodabixUserService UserService => userService;

        internal bool HandlerWasStarted { get => handlerWasStarted; set => handlerWasStarted = value; }

        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            yield return typeof(RestHandler);
        }

        protected override CodabixLicenseStates GetLicenseState()
        {
            return CodabixLicenseStates.Valid;
        }
    }
}
