/*
 * Holds what a started channel needs to run its OPC UA server: the Codabix node and user services,
 * the node to publish, the owning channel with its settings and interface, and the license volume
 * and temporary flag decided in OpcUaServerChannel.StartCore.
 */
using Codabix;
using Codabix.Logging;
using Codabix.EntityModel.Modules.Interface;
using Opc.UaFx.Server;
using Codabix.Plugin;
using Codabix.EntityModel;

#pragma warning disable 8618

sealed partial class ServerChannelRuntime
{
    private readonly ICodabixNodeService nodeService;
    private readonly ICodabixUserService userService;
    private readonly ICodabixNode rootNode;
    /// <summary>
    /// True when the channel's Nodes folder was empty and the lock's root node was passed in
    /// instead.
    /// </summary>
    private readonly bool addUserGroupFolder;

    private readonly OpcUaServerInterface serverInterface;
    private readonly OpcUaServerChannel channel;
    private readonly OpcUaChannelSettings settings;
    private readonly long volSpace;
    private readonly bool isTemp;

    private DiagnosticsSettings.DiagnosticsFlags diag;

    private volatile OpcServer? server;
    private NodeBridgeManager bridgeManager;
    private volatile string cultureName;

    public ServerChannelRuntime(ICodabixNodeService nodeService, ICodabixUserService userService, ICodabixNode rootNode, bool addUserGroupFolder, OpcUaServerChannel channel, long volSpace, bool isTemp = false)
    {
        this.nodeService = nodeService;
        this.userService = userService;
        this.rootNode = rootNode!;
        this.addUserGroupFolder = addUserGroupFolder;
        // Requires the channel to sit two parent levels below an OpcUaServerInterface; any other
        // parent chain makes this cast throw.
        this.serverInterface = (OpcUaServerInterface)channel.Parent!.Parent!;
        this.channel = channel;
        this.settings = (OpcUaChannelSettings)channel.Settings;
        this.volSpace = volSpace;
        this.isTemp = isTemp;
    }
}

#pragma warning restore 8618
