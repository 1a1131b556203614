/*
 * Adds an operation node, chosen by the channel's mode, under the node this action was built for;
 * for REST channels it also fills that node with default settings fields. The constructor stores
 * the node service, the channel settings and the parent node. HandleActionAsync uses them in a
 * fixed order: it reads the service's current node lock, reloads the channel settings, prepares
 * the node structure, and creates every node through that lock. It then returns a result that asks
 * the table to refresh.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.WebServiceClientDevicePlugin;
using Lorvirix.Web;
using XName = System.Xml.Linq.XName;

/// <summary>
/// Context-menu action whose parent node comes from the constructor, not from the node passed to
/// HandleActionAsync.
/// </summary>
internal sealed class CreateMethodNodesAction : CodabixContextMenuAction
{
    private readonly ICodabixNodeService service;
    private readonly WebServiceChannelSettings _Channel;
    private readonly ICodabixNode parentNode;

    /// <summary>
    /// The base receives a label from the string table and null as its second argument.
    /// </summary>
    public CreateMethodNodesAction(ICodabixNodeService nodeService, WebServiceChannelSettings channel, ICodabixNode node) 
        : base(StringTable.Get(1529661625), null)
    {
        service = nodeService;
        _Channel = channel;
        parentNode = node;
    }

    public override Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node)
    {
        // Every node below is created through this lock, so the action must run while the service
        // holds one; otherwise it throws before anything is created.
        ICodabixNodeLock nodeLock = service.CurrentNodeLock;
        if (nodeLock == null)
            throw new InvalidOperationException();


        /* Load channel */
        _Channel.Load();
        // Load runs before Mode is read, so the branch follows the stored settings rather than any
        // earlier in-memory value.
        ChannelMode mode = _Channel.Mode;

        // The name is a fixed resource key. The path is set next, and the parent identifier ties
        // the operation to the constructor's node.
        CodabixNodeStructure structure = new CodabixNodeStructure
        {
            Name = "Codabix.WebServiceClientDevicePlugin.ChannelEntityHandler.requestOperation", //#NOI18N
            Type = CodabixNodeType.Operation,
            ParentIdentifier = parentNode.Identifier
        };

        // Any mode other than Rest takes the second path, so a SOAP channel, for example, gets
        // that path.
        if (mode == ChannelMode.Rest)
            structure.Path = StringTable.Get(1529661679);
        else
            structure.Path = StringTable.Get(1529661464);

        // The structure is prepared with the Recursive and RenameDuplicates options before it is
        // created, so the created node uses the prepared structure.
        service.PrepareNode(structure, CodabixPrepareNodeOptions.Recursive | CodabixPrepareNodeOptions.RenameDuplicates);

        // The returned node becomes the parent of both settings folders in the REST branch.
        ICodabixNode createdNode = nodeLock.CreateNode(structure);
        
        /* Create default nodes depending on channel mode */
        if (mode == ChannelMode.Rest)
        {
            // An existing "AvailableIdentifierSettings" child is reused when FindNode returns one;
            // otherwise a folder is created. If both give null, the action throws before any field
            // is added.
            ICodabixNode availableIdentifierSettingsNode = createdNode.FindNode("AvailableIdentifierSettings", CodabixFindNodeOptions.Default) ?? nodeLock.CreateNode(new CodabixNodeStructure { Name = "AvailableIdentifierSettings", Type = CodabixNodeType.Folder, ParentIdentifier = createdNode.Identifier }); //#NOI18N
            if (availableIdentifierSettingsNode == null)
                throw new InvalidOperationException();

            // Uses the same find-or-create rule for the protocol-settings folder, which receives
            // Port, Value and Identifier.
            ICodabixNode availableProtocolSettingsNode = createdNode.FindNode("AvailableProtocolSettings", CodabixFindNodeOptions.Default) ?? nodeLock.CreateNode(new CodabixNodeStructure { Name = "AvailableProtocolSettings", Type = CodabixNodeType.Folder, ParentIdentifier = createdNode.Identifier }); //#NOI18N
            if (availableProtocolSettingsNode == null)
                throw new InvalidOperationException();

            // The identifier folder gets three string fields: ResultPattern, Value and Identifier.
            nodeLock.CreateNode(new CodabixNodeStructure
            {
                Name = "ResultPattern", //#NOI18N
                Type = CodabixNodeType.Field,
                ValueType = CodabixTypes.String,
                ParentIdentifier = availableIdentifierSettingsNode.Identifier
            });

            nodeLock.CreateNode(new CodabixNodeStructure
            {
                Name = "Value", //#NOI18N
                Type = CodabixNodeType.Field,
                ValueType = CodabixTypes.String,
                ParentIdentifier = availableIdentifierSettingsNode.Identifier
            });

            nodeLock.CreateNode(new CodabixNodeStructure
            {
                Name = "Identifier", //#NOI18N
                Type = CodabixNodeType.Field,
                ValueType = CodabixTypes.String,
                ParentIdentifier = availableIdentifierSettingsNode.Identifier
            });

            // Port is the only Int32 field. The names Value and Identifier repeat here but do not
            // clash, because their parent is the protocol folder.
            nodeLock.CreateNode(new CodabixNodeStructure
            {
                Name = "Port", //#NOI18N
                Type = CodabixNodeType.Field,
                ValueType = CodabixTypes.Int32,
                ParentIdentifier = availableProtocolSettingsNode.Identifier
            });

            nodeLock.CreateNode(new CodabixNodeStructure
            {
                Name = "Value", //#NOI18N
                Type = CodabixNodeType.Field,
                ValueType = CodabixTypes.String,
                ParentIdentifier = availableProtocolSettingsNode.Identifier
            });

            nodeLock.CreateNode(new CodabixNodeStructure
            {
                Name = "Identifier", //#NOI18N
                Type = CodabixNodeType.Field,
                ValueType = CodabixTypes.String,
                ParentIdentifier = availableProtocolSettingsNode.Identifier
            });
        }
        
        // All work above is synchronous, so the result is wrapped in a completed task;
        // refreshTable true tells the caller to reload the table.
        return Task.FromResult<CodabixContextMenuResult>(new CodabixContextMenuVoidResult(refreshTable: true));
    }
}
