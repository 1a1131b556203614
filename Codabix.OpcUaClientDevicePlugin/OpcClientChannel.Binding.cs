using System;
using System.Linq;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.NodeConfiguration;
using Codabix.OpcUa.ClientDevicePlugin;

#nullable enable

internal sealed partial class OpcClientChannel
{
    private ICodabixNode? BrowseCommandNode;

    private ICodabixNode? EventsNode;

    // The variables are bound: the "Browse" command node of the channel (made if missing, with its input arguments nodeId
    // and browseChildren) gets the browse command, the "Alarms + Events" node the context actions of the conditions.
    private void OnVariableBind(object? sender = null, EventArgs? e = null)
    {
        var service = this.Binding.Service;
        var channelNode = this.Binding.Node;
        var variablesNode = this.Variables.Binding.Node;
        if (service == null || channelNode == null || variablesNode == null || service.NodeService.CurrentNodeLock is not { } nodeLock)
            return;

        this.ChannelService = service.NodeService;
        this.ChannelLoadNode = variablesNode;
        this.Node = channelNode;

        var commandNode = channelNode.FindNode("Browse", CodabixFindNodeOptions.NotRecursive);
        if (commandNode == null)
        {
            commandNode = nodeLock.CreateNode(new CodabixNodeStructure { ParentIdentifier = channelNode.Identifier, Name = "Browse", Type = CodabixNodeType.Command });
            var inputs = nodeLock.CreateNode(new CodabixNodeStructure { ParentIdentifier = commandNode.Identifier, Name = "InputArguments", Type = CodabixNodeType.Folder });
            nodeLock.CreateNode(new CodabixNodeStructure { ParentIdentifier = inputs.Identifier, Name = "nodeId", Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(CodabixTypeCode.String) });
            nodeLock.CreateNode(new CodabixNodeStructure { ParentIdentifier = inputs.Identifier, Name = "browseChildren", Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(CodabixTypeCode.Boolean) });
        }

        this.BrowseCommandNode = commandNode;
        commandNode.RegisterCommand(this.BrowseNodesCommand);

        if (this.Events?.Binding.Node is { } eventsNode)
        {
            this.EventsNode = eventsNode;
            eventsNode.RegisterContextMenuAction(this.ChannelService, this.RefreshConditionsAction);
            eventsNode.RegisterContextMenuAction(this.ChannelService, this.CreateConditionsAction);
        }
    }

    // The variables are unbound: the registrations are taken back; where the variables are still bound (the channel's start
    // calls this), they are made anew on the current nodes.
    private void OnVariableUnbind(object? sender = null, EventArgs? e = null)
    {
        this.BrowseCommandNode?.UnregisterCommand(this.BrowseNodesCommand);
        this.BrowseCommandNode = null;

        if (this.EventsNode != null && this.ChannelService != null)
        {
            this.EventsNode.UnregisterContextMenuAction(this.ChannelService, this.RefreshConditionsAction);
            this.EventsNode.UnregisterContextMenuAction(this.ChannelService, this.CreateConditionsAction);
        }

        this.EventsNode = null;

        if (this.Variables.Binding.IsBound)
            this.OnVariableBind();
    }

    // The context actions of "Alarms + Events": "Create conditions" browses the fields of the events at (or below) the node,
    // "Refresh conditions" has the server send their conditions again.
    private async Task RunConditionsActionAsync(ICodabixNode node, bool doCreate)
    {
        EventSubscriptionNode[] subscriptions;
        using (await (this.Binding.Service ?? throw new InvalidOperationException()).LockReadAsync())
        {
            var events = this.Events ?? throw new InvalidOperationException(CodabixEntityResources.Instance.NodeNoWorker);
            subscriptions = events.Where(item => node == events.Binding.Node || item.Binding.Node == node).ToArray();
        }

        foreach (var subscription in subscriptions)
            await (doCreate ? subscription.Browse() : subscription.ConditionRefresh());
    }
}
