using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Codabix;
using Codabix.NodeConfiguration;
using Codabix.NodeConfiguration.ContextMenu;
using Sinumerik.Advanced;

internal sealed partial class SinumerikChannel
{
    private const string ReadCommandName = "ReadCommand";
    private const string TransferCommandName = "TransferCommand";

    /// <summary>
    /// Reads an NCK variable by its address (ReadCommand): its value as text, its identity (the id TransferCommand takes) and the
    /// error (UTF-8 text; empty when the read succeeded).
    /// </summary>
    internal async Task<(string Result, string Id, CodabixBlob Error)> ReadAsync(string name)
    {
        try
        {
            var identity = NckVariable.Parse(name, CodabixType.GetType(CodabixTypeCode.String)).Identity;
            var value = await GetWorker().RunAsync(connection => connection.Read(identity));
            return (Convert.ToString(value, CultureInfo.InvariantCulture)!, identity.ToString(), new CodabixBlob(Array.Empty<byte>()));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return (string.Empty, name, new CodabixBlob(Encoding.UTF8.GetBytes(ex.Message)));
        }
    }

    /// <summary>
    /// Writes a value (as text, converted to the variable's type) to the NCK variable of the id ReadCommand gave (TransferCommand).
    /// A value that came with a read error is not transferred.
    /// </summary>
    internal Task WriteAsync(string value, string id, CodabixBlob error)
    {
        if (error.ToArray().Length > 0)
        {
            throw new InvalidOperationException("The value was read with an error and is not transferred: " + Encoding.UTF8.GetString(error.ToArray()));
        }

        var identity = NckVariable.Parse(id, CodabixType.GetType(CodabixTypeCode.String)).Identity;
        return GetWorker().RunAsync(connection =>
        {
            connection.Write(identity, value);
            return true;
        });
    }

    private NckChannelWorker GetWorker()
    {
        return base.Worker as NckChannelWorker ?? throw new InvalidOperationException("The channel is not running (or runs in simulation mode).");
    }

    /// <summary>
    /// The channel's node is bound: it gets the "Generate Configuration" wizard in its context menu, and (once its Variables
    /// are bound) the commands ReadCommand (input Name; output Result, variableid, Error) and TransferCommand (input Value,
    /// variableid, Error) as command nodes.
    /// </summary>
    private void OnBindingBound(object? sender, EventArgs e)
    {
        nodeService = Binding.Service!.NodeService;
        channelNode = Binding.Node!;
        importNodesAction = new ImportNodesAction(nodeService, this);
        channelNode.RegisterContextMenuAction(nodeService, importNodesAction);
    }

    private void OnBindingUnbound(object? sender, EventArgs e)
    {
        if (channelNode != null)
        {
            channelNode.UnregisterContextMenuAction(nodeService, importNodesAction);
            readCommandNode?.UnregisterCommand(readCommand);
            transferCommandNode?.UnregisterCommand(transferCommand);
            channelNode = readCommandNode = transferCommandNode = null;
        }
    }

    /// <summary>
    /// The Variables node is bound (the last of the channel's members): the channel's command nodes are made now, so that
    /// their argument "Name" is not taken for the channel's member "Name" while that one is still missing.
    /// </summary>
    private void OnVariablesBindingBound(object? sender, EventArgs e)
    {
        if (channelNode != null && readCommandNode == null)
        {
            var nodeLock = nodeService.CurrentNodeLock;
            readCommandNode = GetCommandNode(nodeLock, ReadCommandName, new[] { ("Name", CodabixTypeCode.String) },
                new[] { ("Result", CodabixTypeCode.String), ("variableid", CodabixTypeCode.String), ("Error", CodabixTypeCode.Blob) });
            transferCommandNode = GetCommandNode(nodeLock, TransferCommandName,
                new[] { ("Value", CodabixTypeCode.String), ("variableid", CodabixTypeCode.String), ("Error", CodabixTypeCode.Blob) }, Array.Empty<(string, CodabixTypeCode)>());
            readCommandNode.RegisterCommand(readCommand);
            transferCommandNode.RegisterCommand(transferCommand);
        }

        variableContextMenuAction = new VariableContextMenuAction(Variables.Binding.Service!.NodeService, this);
        Variables.Binding.Node!.RegisterContextMenuAction(Variables.Binding.Service.NodeService, variableContextMenuAction);
    }

    private void OnVariablesBindingUnbound(object? sender, EventArgs e)
    {
        if (variableContextMenuAction != null && Variables.Binding.Node is { } node)
        {
            node.UnregisterContextMenuAction(Variables.Binding.Service!.NodeService, variableContextMenuAction);
        }

        variableContextMenuAction = null;
    }

    /// <summary>The command node of the channel with its argument folders (made when missing).</summary>
    private ICodabixNode GetCommandNode(ICodabixNodeLock nodeLock, string name, (string Name, CodabixTypeCode Type)[] inputs, (string Name, CodabixTypeCode Type)[] outputs)
    {
        var node = channelNode!.FindNode(new[] { name });
        if (node != null)
        {
            return node;
        }

        node = nodeLock.CreateNode(new CodabixNodeStructure { ParentIdentifier = channelNode.Identifier, Name = name, Type = CodabixNodeType.Command });
        foreach (var (folder, arguments) in new[] { ("InputArguments", inputs), ("OutputArguments", outputs) })
        {
            var folderNode = nodeLock.CreateNode(new CodabixNodeStructure { ParentIdentifier = node.Identifier, Name = folder, Type = CodabixNodeType.Folder });
            foreach (var (argument, type) in arguments)
            {
                nodeLock.CreateNode(new CodabixNodeStructure { ParentIdentifier = folderNode.Identifier, Name = argument, Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(type) });
            }
        }

        return node;
    }
}
