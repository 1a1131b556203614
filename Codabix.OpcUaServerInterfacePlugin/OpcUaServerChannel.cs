/*
 * Runs one OPC UA server channel. StartCore queries the license volume and finds the user service,
 * then under the service write lock loads the settings and picks the node to hand over, and
 * finally builds and starts a ServerChannelRuntime. StopCore stops that runtime and undoes the
 * channel count.
 */
using System.Diagnostics;
using System.Linq;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Interface;
using Codabix.Plugin;

#pragma warning disable 8618

// The OPC UA Server interface channel class.
sealed partial class OpcUaServerChannel : CodabixInterfaceChannel
{
    /// <summary>
    /// Shared by every instance; counts started channels that are not temporary.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static long channelCount;

    [CodabixEntityType(typeof(OpcUaChannelSettings))]
    public override CodabixModuleChannelSettings Settings
    {
        get
        {
            return base.Settings;
        }
    }

    [CodabixEntity(Order = 40)]
    [CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.Common)]
    public NodeCollection Nodes
    {
        get
        {
            return GetValue<NodeCollection>("Nodes");
        }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ServerChannelRuntime runtime;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isTemp;

    protected override bool StartCore()
    {
        if(!base.StartCore())
            return false;

        var service = Binding.Service;

        if(service == null)
            return false;

        Status.Update(0);

        long volSpace = Codabix.OpcUa.ServerInterfacePlugin.Plugin.CurrentPlugin.GetLicenseVolumeResourceManager().TryAcquireVolumeResource(0).Item2;
        // Temporary once a volume other than -1 came back and a non-temporary channel already
        // runs: volSpace 500 with channelCount 1 gives true, while volSpace -1 always gives false.
        this.isTemp = volSpace != -1 && channelCount >= 1;

        var host = CodabixPluginManager.HostOf(this);
        var userService = host?.GetServices<ICodabixUserService>()?.FirstOrDefault();

        if(userService == null)
            return false;

        ICodabixNode rootNode;
        bool useRootNode = false;

        using (var lk = service.LockWrite())
        {
            this.CaptureLabel();
            this.Settings.Load();
            rootNode = this.Nodes.Binding.Node;

            // With an empty Nodes folder the lock's root node goes to the runtime instead, and
            // useRootNode tells the runtime so.
            if(rootNode.Children.Count == 0)
            {
                rootNode = lk.RootNode;
                useRootNode = true;
            }
        }

        this.runtime = new ServerChannelRuntime(service.NodeService, userService, rootNode, useRootNode, this, volSpace, this.isTemp);
        this.runtime.Start();

        if(!this.isTemp)
            channelCount++;

        return true;
    }

    protected override bool StopCore()
    {
        // Relies on StartCore having created the runtime; temporary channels leave the count
        // untouched, matching StartCore.
        this.runtime!.Stop();

        if(!this.isTemp)
            channelCount--;

        Status.Update(100);
        base.StopCore();
        return true;
    }

    private sealed class ChannelLabel
    {
        public string label;
    }
}

#pragma warning restore 8618
