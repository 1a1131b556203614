/*
 * Entry point of the plugin. It offers WebServiceClientDevice as its only entity type, and on
 * start stores itself in the static Instance before running the base start logic.
 */
using System;
using System.Collections.Generic;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;

namespace Codabix.WebServiceClientDevicePlugin
{
    [CodabixPluginAttribute("9078fe50-870d-4db6-ae52-1c10b6e68fbb")]
    public class Plugin : CodabixPlugin, ICodabixDeviceProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
    {
        /// <summary>
        /// Null until StartCore runs, and set before base.StartCore.
        /// </summary>
        internal static Plugin Instance
        {
            get;
            private set;
        }

        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            return new Type[] { typeof(WebServiceClientDevice) };
        }

        protected override void StartCore()
        {
            Instance = this;
            base.StartCore();
        }
    }
}
