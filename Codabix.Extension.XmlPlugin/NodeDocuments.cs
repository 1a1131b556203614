using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Codabix;
using Codabix.Extension.XmlPlugin.Serialization;
using Codabix.NodeConfiguration.ContextMenu;

/// <summary>
/// The texts of the plugin (node command metadata and context menu wizards); the argument names are the ones the commands read.
/// </summary>
internal static class Strings
{
    public const string Metadata_Extension_XmlPlugin_ContextMenu_Actions_CreateNode_Dialog_Title = "Download as XML";
    public const string Metadata_Extension_XmlPlugin_ContextMenu_Actions_CreateNode_Dialog_IgnoreArray_Name = "Leave out the values of array nodes";
    public const string Metadata_Extension_XmlPlugin_ContextMenu_Actions_CreateNode_Dialog_PluginName_Message = "The node and its subtree are downloaded as an XML node list (<i>https://schemas.lorvirix.de/codabix/2018/nodes</i>).";
    public const string Metadata_Extension_XmlPlugin_ContextMenu_Actions_ImportDocument_Dialog_Title = "Import from XML";
    public const string Metadata_Extension_XmlPlugin_ContextMenu_Actions_ImportDocument_Dialog_File_Name = "XML node list";
    public const string Metadata_Extension_XmlPlugin_ContextMenu_Actions_ImportDocument_Dialog_Overwrite_Name = "Overwrite existing nodes";
    public const string Metadata_Extension_XmlPlugin_Methods_CreateNode_Name = "CreateNode";
    public const string Metadata_Extension_XmlPlugin_Methods_CreateNode_Description = "Creates the XML document of a node and its subtree.";
    public const string Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_PluginName_Name = "PluginName";
    public const string Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_TypeName_Name = "TypeName";
    public const string Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_IgnoreArray_Name = "IgnoreArray";
    public const string Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_IgnoreDuplicates_Name = "IgnoreDuplicates";
    public const string Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_GenerateStubs_Name = "GenerateStubs";
    public const string Metadata_Extension_XmlPlugin_Methods_ImportDocument_Name = "ImportDocument";
    public const string Metadata_Extension_XmlPlugin_Methods_ImportDocument_Description = "Creates the nodes an XML document describes below a node.";
    public const string Metadata_Extension_XmlPlugin_Methods_ImportDocument_Arguments_PluginName_Name = "IgnoreArray";
}

/// <summary>
/// The obfuscated string lookup of the assembly.
/// </summary>
internal static class StringCache
{
    public static string bg(int id) => id switch
    {
        1449993258 => @"yyyy-MM-dd\THH:mm:ss\Z",
        _ => throw new ArgumentOutOfRangeException(nameof(id)),
    };
}

/// <summary>
/// Writes a node tree as an XML node list.
/// </summary>
internal static class NodeListDocument
{
    private static readonly XmlSerializer serializer = new(typeof(NodeListContainer));

    public static string CreateXmlDocumentString(ICodabixNode node, bool ignoreArray)
    {
        var container = new NodeListContainer { Nodes = new List<Node> { ToXmlNode(node, ignoreArray) } };
        // the download is UTF-8: so says the declaration
        using var stream = new MemoryStream();
        using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            serializer.Serialize(writer, container);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    internal static NodeListContainer ReadXmlDocument(string content)
    {
        using var reader = XmlReader.Create(new StringReader(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
        if (!serializer.CanDeserialize(reader))
            throw new InvalidDataException("The XML document is no node list (<Nodes xmlns=\"https://schemas.lorvirix.de/codabix/2018/nodes\">).");
        return (NodeListContainer)serializer.Deserialize(reader)!;
    }

    internal static string? ToText(object? value) => value switch
    {
        null => null,
        DateTime dateTime => XmlConvert.ToString(dateTime, XmlDateTimeSerializationMode.RoundtripKind),
        TimeSpan timeSpan => XmlConvert.ToString(timeSpan),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    };

    internal static string? ToText(CodabixType? type) => type == null ? null : type.TypeCode + (type.IsArray ? "[]" : string.Empty);

    private static Node ToXmlNode(ICodabixNode node, bool ignoreArray)
    {
        var result = new Node
        {
            Name = node.Name,
            DisplayName = node.DisplayName!,
            Description = node.Description!,
            Location = node.Location!,
            HistoryInterval = ToText(node.HistoryInterval)!,
            HistoryOptions = node.HistoryOptions == CodabixNodeHistoryOptions.Inactive ? null! : node.HistoryOptions.ToString(),
            Unit = node.Unit!,
            Path = (node.Path != null && node.PathType != null ? CodabixSerializer.Serialize(node.Path, node.PathType) : ToText(node.Path))!,
            NodeType = node.Type.ToString(),
            ValueType = ToText(node.ValueType)!,
            HistoryResolution = ToText(node.HistoryResolution)!,
            IsReadOnly = node.IsReadOnly ? XmlConvert.ToString(true) : null!,
            MaxHistoryValues = ToText(node.MaxHistoryValues)!,
            MaxHistoryAge = ToText(node.MaxHistoryAge)!,
            MinValue = ToText(node.MinValue)!,
            MaxValue = ToText(node.MaxValue)!,
            Hysteresis = ToText(node.Hysteresis)!,
            ScalingFactor = ToText(node.ScalingFactor)!,
            ScalingOffset = ToText(node.ScalingOffset)!,
            Format = node.Format!,
            PathType = ToText(node.PathType)!,
            VirtualLinkPath = node.VirtualLinkDestination?.GetNodePath().ToString()!,
            Children = node.RealChildren.Select(child => ToXmlNode(child, ignoreArray)).ToList(),
        };

        if (node.Value is CodabixNodeValue value && value.Value != null && !(ignoreArray && node.ValueType?.IsArray == true))
        {
            result.Value = new NodeValue
            {
                Value = (value.Value is ICodabixArray ? CodabixSerializer.Serialize(value.Value, node.ValueType!) : ToText(value.Value))!,
                ValueType = ToText(value.ValueType)!,
                StatusCode = value.Status.StatusCode.ToString(),
                StatusText = value.Status.StatusText!,
                Timestamp = ToText(value.Timestamp)!,
            };
        }

        return result;
    }
}

/// <summary>
/// Creates the nodes an XML node list describes.
/// </summary>
internal static class NodeListImporter
{
    /// <summary>
    /// Reads the node list (<paramref name="content"/>, or the file <paramref name="fileName"/>) and creates its nodes below
    /// <paramref name="parent"/>: a node that exists is updated with <paramref name="overwrite"/>, otherwise it is an error;
    /// with <paramref name="createDirectories"/> an existing folder is taken as it is and its children are imported into it.
    /// </summary>
    public static void ImportDocument(ICodabixNodeService nodeService, ICodabixNodeLock nodeLock, ICodabixNode parent, string fileName, string? content, bool overwrite, bool createDirectories)
    {
        var container = NodeListDocument.ReadXmlDocument(content ?? File.ReadAllText(fileName));
        using var transaction = nodeLock.BeginTransaction();
        var links = new List<(ICodabixNode Node, string Destination)>();
        foreach (var node in container.Nodes ?? new List<Node>())
            Import(nodeLock, parent, node, overwrite, createDirectories, links);
        // the destination of a link may be a node of the document that follows it
        foreach (var (node, destination) in links)
            nodeLock.LinkNode(node.Identifier, nodeLock.FindNode(destination)?.Identifier ?? throw new ArgumentException($"The link destination '{destination}' is not found."));
        transaction.Commit();
    }

    private static void Import(ICodabixNodeLock nodeLock, ICodabixNode parent, Node xmlNode, bool overwrite, bool createDirectories, List<(ICodabixNode Node, string Destination)> links)
    {
        var type = Enum.Parse<CodabixNodeType>(xmlNode.NodeType ?? nameof(CodabixNodeType.Folder));
        var structure = new CodabixNodeStructure { ParentIdentifier = parent.Identifier, Name = xmlNode.Name, Type = type };
        if (xmlNode.DisplayName != null) structure.DisplayName = xmlNode.DisplayName;
        if (xmlNode.Description != null) structure.Description = xmlNode.Description;
        if (xmlNode.Location != null) structure.Location = xmlNode.Location;
        if (xmlNode.Unit != null) structure.Unit = xmlNode.Unit;
        if (xmlNode.Path != null) structure.Path = xmlNode.Path;
        if (xmlNode.HistoryInterval != null) structure.HistoryInterval = int.Parse(xmlNode.HistoryInterval, CultureInfo.InvariantCulture);
        if (xmlNode.HistoryOptions != null) structure.HistoryOptions = Enum.Parse<CodabixNodeHistoryOptions>(xmlNode.HistoryOptions);
        if (xmlNode.HistoryResolution != null) structure.HistoryResolution = double.Parse(xmlNode.HistoryResolution, CultureInfo.InvariantCulture);
        if (xmlNode.MaxHistoryValues != null) structure.MaxHistoryValues = long.Parse(xmlNode.MaxHistoryValues, CultureInfo.InvariantCulture);
        if (xmlNode.MaxHistoryAge != null) structure.MaxHistoryAge = long.Parse(xmlNode.MaxHistoryAge, CultureInfo.InvariantCulture);
        if (xmlNode.MinValue != null) structure.MinValue = double.Parse(xmlNode.MinValue, CultureInfo.InvariantCulture);
        if (xmlNode.MaxValue != null) structure.MaxValue = double.Parse(xmlNode.MaxValue, CultureInfo.InvariantCulture);
        if (xmlNode.Hysteresis != null) structure.Hysteresis = double.Parse(xmlNode.Hysteresis, CultureInfo.InvariantCulture);
        if (xmlNode.ScalingFactor != null) structure.ScalingFactor = double.Parse(xmlNode.ScalingFactor, CultureInfo.InvariantCulture);
        if (xmlNode.ScalingOffset != null) structure.ScalingOffset = double.Parse(xmlNode.ScalingOffset, CultureInfo.InvariantCulture);
        // Precision is the older name of the format (as in the web API's node structure)
        if ((xmlNode.Format ?? xmlNode.Precision) != null) structure.Format = xmlNode.Format ?? xmlNode.Precision;
        if (xmlNode.PathType != null)
        {
            structure.PathType = ParseType(xmlNode.PathType);
            if (xmlNode.Path != null) structure.Path = CodabixSerializer.Deserialize(xmlNode.Path, structure.PathType)!;
        }
        var valueType = xmlNode.ValueType == null ? null : ParseType(xmlNode.ValueType);
        if (valueType != null) structure.ValueType = valueType;

        var node = parent.RealChildren.FirstOrDefault(child => child.Name == xmlNode.Name);
        if (node == null)
            node = nodeLock.CreateNode(structure);
        else if (overwrite)
        {
            // a read-only node takes the file's value as a new node does: writable until its value is written
            xmlNode.IsReadOnly ??= XmlConvert.ToString(node.IsReadOnly);
            structure.IsReadOnly = false;
            nodeLock.UpdateNode(node.Identifier, structure);
        }
        else if (!(createDirectories && node.Type.IsFolderNode() && type.IsFolderNode()))
            throw new ArgumentException($"The node '{parent.Name}/{xmlNode.Name}' exists already.");

        if (xmlNode.VirtualLinkPath != null)
            links.Add((node, xmlNode.VirtualLinkPath));

        if (xmlNode.Value?.Value != null && valueType != null)
        {
            var text = xmlNode.Value.Value;
            object value = valueType.IsArray ? CodabixSerializer.Deserialize(text, valueType)!
                : valueType.UnderlyingType == typeof(DateTime) ? XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind)
                : valueType.UnderlyingType == typeof(TimeSpan) ? XmlConvert.ToTimeSpan(text)
                : Convert.ChangeType(text, valueType.UnderlyingType, CultureInfo.InvariantCulture);
            nodeLock.WriteNodeValues(new CodabixWriteNodeValueTuple(node, new CodabixNodeValue(value)));
        }

        // read-only once its value is written (a read-only node takes no value)
        if (xmlNode.IsReadOnly != null)
            nodeLock.UpdateNode(node.Identifier, new CodabixNodeStructure { IsReadOnly = XmlConvert.ToBoolean(xmlNode.IsReadOnly) });

        foreach (var child in xmlNode.Children ?? new List<Node>())
            Import(nodeLock, node, child, overwrite, createDirectories, links);
    }

    private static CodabixType ParseType(string text) =>
        CodabixType.GetType(Enum.Parse<CodabixTypeCode>(text.Replace("[]", string.Empty)), text.EndsWith("[]", StringComparison.Ordinal));
}

/// <summary>
/// The context menu action that imports an uploaded XML node list below the selected node.
/// </summary>
internal sealed class WizardLaunchAction : CodabixContextMenuAction
{
    private readonly ICodabixNodeService _nodeService;

    public WizardLaunchAction(ICodabixNodeService nodeService) :
        base(Strings.Metadata_Extension_XmlPlugin_ContextMenu_Actions_ImportDocument_Dialog_Title, CodabixContextMenuActionInheritanceFilter.NodeAndSubtree)
    {
        _nodeService = nodeService;
    }

    public override Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node) =>
        Task.FromResult<CodabixContextMenuResult>(new ImportWizardResult(_nodeService, node));

    private sealed class ImportWizardResult : CodabixContextMenuWizardResult
    {
        private readonly ICodabixNodeService _nodeService;
        private readonly ICodabixNode _node;

        public ImportWizardResult(ICodabixNodeService nodeService, ICodabixNode node)
        {
            _nodeService = nodeService;
            _node = node;
        }

        public override string WizardTitle => Strings.Metadata_Extension_XmlPlugin_ContextMenu_Actions_ImportDocument_Dialog_Title;

        public override IEnumerable<CodabixContextMenuWizardUIEntry> UIEntries => new CodabixContextMenuWizardUIEntry[]
        {
            new() { Title = Strings.Metadata_Extension_XmlPlugin_ContextMenu_Actions_ImportDocument_Dialog_File_Name, Control = new CodabixContextMenuWizardUIFileUploadControl(".xml") },
            new() { Title = Strings.Metadata_Extension_XmlPlugin_ContextMenu_Actions_ImportDocument_Dialog_Overwrite_Name, Control = new CodabixContextMenuWizardUICheckboxControl(false) },
        };

        public override async ValueTask<CodabixContextMenuResult> ContinueWizardAsync(IReadOnlyList<object> userChoices)
        {
            // the uploaded file comes as [file name, base64 of its bytes]
            var content = new StreamReader(new MemoryStream(Convert.FromBase64String((string)((object[])userChoices[0])[1]))).ReadToEnd();
            var overwrite = userChoices.Count > 1 && Convert.ToBoolean(userChoices[1], CultureInfo.InvariantCulture);

            using var @lock = await _nodeService.EnterLockAsync(CodabixNodeLockMode.Write);
            NodeListImporter.ImportDocument(_nodeService, @lock, _node, "upload.xml", content, overwrite, true);
            return new CodabixContextMenuVoidResult(true);
        }
    }
}

internal sealed partial class FileExportNode
{
    private void OnBinding(object? sender, EventArgs e)
    {
        _nodeService = Binding.Service!.NodeService;
        _ownerNode = Binding.Node;
    }

    private void OnUnbinding(object? sender, EventArgs e)
    {
        _ownerNode = null;
        _xmlDocumentNode = null;
    }

    private static ICodabixNode GetNode(ICodabixNodeLock nodeLock, string nodePath) =>
        nodeLock.FindNode(nodePath) ?? throw new ArgumentException($"The node '{nodePath}' is not found.");

    /// <summary>
    /// CreateNode: the XML document of the node at <paramref name="nodePath"/> becomes the value of the document node
    /// (a string node "XmlDocument" below the owner node); <paramref name="typeName"/> is the document's file name.
    /// </summary>
    private void CreateNode(string nodePath, bool ignoreArray, out string typeName)
    {
        using var @lock = _nodeService.EnterLock(CodabixNodeLockMode.Write);
        var node = GetNode(@lock, nodePath);
        var document = NodeListDocument.CreateXmlDocumentString(node, ignoreArray);
        _xmlDocumentNode ??= _ownerNode!.RealChildren.FirstOrDefault(n => n.Name == "XmlDocument")
            ?? @lock.CreateNode(new CodabixNodeStructure { ParentIdentifier = _ownerNode.Identifier, Name = "XmlDocument", Type = CodabixNodeType.Value, ValueType = CodabixTypes.String });
        @lock.WriteNodeValues(new CodabixWriteNodeValueTuple(_xmlDocumentNode, new CodabixNodeValue(document)));
        typeName = node.Name + ".xml";
    }
}
