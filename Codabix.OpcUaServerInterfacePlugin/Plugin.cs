using System;
using System.Collections.Generic;
using System.Linq;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Interface;
using Codabix.Plugin;

namespace Codabix.OpcUa.ServerInterfacePlugin
{
    // The plugin that provides the OPC UA Server interface (OpcUaServerInterface).
    [CodabixPlugin("{6A1D3F0C-5B8E-4C1A-9E7D-2F4B8C0D5E31}")]
    public class Plugin : CodabixPlugin, ICodabixInterfaceProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
    {
        private static Plugin? currentPlugin;

        public Plugin(ICodabixPluginHost host)
            : base(host)
        {
            currentPlugin = this;
        }

        public static Plugin CurrentPlugin => currentPlugin!;

        // The servers of the channels that run (the engine stops the plugin, not each channel, when it stops).
        internal HashSet<ServerChannelRuntime> Runtimes { get; } = new HashSet<ServerChannelRuntime>();

        protected override void StopCore()
        {
            ServerChannelRuntime[] runtimes;
            lock (this.Runtimes)
                runtimes = this.Runtimes.ToArray();

            foreach (var runtime in runtimes)
                runtime.Stop();

            base.StopCore();
        }

        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            yield return typeof(OpcUaServerInterface);
        }
    }

    public enum TransportProtocol
    {
        OpcUaTcp = 0,
        Https = 1,
    }

    public enum HostnameMode
    {
        MachineName = 0,
        Custom = 1,
    }
}

// The resources the settings entities name (no localized texts ship with the plugin).
internal static class ResourceStrings
{
}

// The plugin's texts, by the ids its callers use.
internal static class StringLookup
{
    public static string Get(int id) => id switch
    {
        1063531325 => "Codabix",
        1063527861 => "The CODABIX node tree.",
        1063527885 => "CreateNodes",
        1063527903 => "IsNodeAccessible",
        1063527924 => "Read",
        1063527929 => "Write",
        1063527437 => "The user has no write access to the node.",
        1063527491 => "BeforeRead",
        1063527275 => "MonitoredItemCreated",
        1063527516 => "MonitoredItemCreated",
        1063527289 => "MonitoredItemDeleted",
        1063527539 => "MonitoredItemDeleted",
        1063527574 => "MonitoredItemModified",
        1063527591 => "MonitoredItemModified",
        1063527720 => "info",
        1063527745 => "values",
        1063527764 => "timestamps",
        1063527768 => "access",
        _ => throw new ArgumentOutOfRangeException(nameof(id)),
    };
}

// The settings an endpoint security policy has in common.
internal abstract class EndpointPolicy : CodabixEntityObject
{
    public virtual int PolicyLevel => GetValue<int>(nameof(PolicyLevel));

    [CodabixEntity(DefaultValue = true, Description = "If this policy will supported by the OPC-UA Server.")]
    public bool IsActive => GetValue<bool>(nameof(IsActive), true);
}

// The folder of a channel whose children (links to Codabix nodes) the server shows; empty: the whole node tree.
[CodabixEntity(Name = "Nodes", KeyType = CodabixEntityKeyType.Name, Description = "The nodes the OPC UA server provides (all nodes if empty).")]
internal sealed class NodeCollection : CodabixEntityObject
{
}
