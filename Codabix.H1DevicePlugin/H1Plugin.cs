/*
 * Plugin entry point that exposes H1Device as its only entity type. It keeps a static reference to
 * itself, which GetInstance returns; the reference is null until StartCore has run.
 */
using System;
using System.Collections.Generic;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;

namespace Codabix.H1DevicePlugin
{
    [CodabixPlugin("eef83905-8ba3-40d7-8911-3a222a395207")]
    public class H1Plugin : CodabixPlugin, ICodabixDeviceProvider
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private static H1Plugin instance;

        internal static H1Plugin GetInstance() => instance;

        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            yield return typeof(H1Device);
        }

        protected override void StartCore()
        {
            H1Plugin.instance = this;
            base.StartCore();
        }
    }
}
