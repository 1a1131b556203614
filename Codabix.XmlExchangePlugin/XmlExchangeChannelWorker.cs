using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Codabix;
using Codabix.EntityModel;
using Codabix.Plugin;
using Codabix.XmlExchangePlugin;

/// <summary>
/// The kinds of work the worker does in explicit mode: read the file into the nodes, write the node values into the file
/// (through the subscription copy), create the subscription copy of the file; and in either mode read the file for Browse.
/// </summary>
internal enum CustomWorkItemKind
{
    Read,
    Write,
    CreateCopy,
    Browse
}

/// <summary>
/// The channel states the worker reports (the status code of <see cref="CodabixBasicChannelWorker{TVariableCollection, TVariable, TConnection}.UpdateChannelStatus"/>).
/// </summary>
internal static class CodabixBasicChannelState
{
    public const int Error = -1;
    public const int Open = 1;
}

/// <summary>
/// The variable collection of a channel (its "DocumentElement" node: the root element of the XML file).
/// </summary>
sealed class XmlExchangeVariables : CodabixBasicModuleVariableCollection<XmlExchangeVariable>
{
}

sealed partial class XmlExchangeChannelWorker
{
    /// <summary>
    /// The channel methods.
    /// </summary>
    public enum Command
    {
        Browse,
        Load,
        Save
    }

    /// <summary>
    /// Runs a channel method: Load reads the file into the variables, Save writes their values into the file
    /// (explicit mode), Browse creates the variables of the elements and attributes the file holds.
    /// </summary>
    public async Task ExecuteCommand(Command command)
    {
        switch (command)
        {
            case Command.Load:
                await SubscribeAndRead(CustomWorkItemKind.Read);
                break;
            case Command.Save:
                await SubscribeAndRead(CustomWorkItemKind.CreateCopy);
                await SubscribeAndRead(CustomWorkItemKind.Write);
                break;
            case Command.Browse:
                await Browse();
                break;
        }
    }

    /// <summary>
    /// Collects the variables of the channel (under the entity lock): their records by node, relative to the document element,
    /// and as entries the XPath nodes ("/...") and, with <paramref name="allNodes"/>, all value nodes (with
    /// <paramref name="withValues"/> their current values).
    /// </summary>
    private void GetReadWriteNodeActionTag(out WorkerContext context, bool withValues, bool allNodes)
    {
        _settings.Load();
        var filePath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(_settings.FilePath));
        var namespaces = new Dictionary<string, string>();
        if (_settings.Namespaces?.Binding.Node is ICodabixNode namespacesNode)
        {
            foreach (var child in namespacesNode.Children)
                namespaces[child.Name] = child.Path as string ?? string.Empty;
        }

        var variables = Channel.Variables;
        var rootNode = variables.Binding.Node;
        var rootRecord = new XmlNodeRecord(rootNode, rootNode?.Path as string ?? string.Empty, null);
        var recordsByNode = new Dictionary<ICodabixNode, XmlNodeRecord>();
        var entries = new List<(ICodabixNode node, string path, CodabixNodeValue value)>();
        AddRecords(rootRecord, variables);

        void AddRecords(XmlNodeRecord parent, IEnumerable<XmlExchangeVariable> children)
        {
            foreach (var variable in children)
            {
                var node = variable.Binding.Node;
                var path = node?.Path as string;
                if (string.IsNullOrEmpty(path))
                    continue;

                // a path from the document ("/...") is an XPath that is evaluated for its own
                if (path.StartsWith("/", StringComparison.Ordinal))
                {
                    if (!node.Type.IsFolderNode())
                        entries.Add((node, path, withValues ? node.Value : null));
                    continue;
                }

                var record = new XmlNodeRecord(node, path, parent);
                parent.ChildRecords.Add(record);
                if (!node.Type.IsFolderNode())
                {
                    recordsByNode[node] = record;
                    if (allNodes)
                        entries.Add((node, path, withValues ? node.Value : null));
                }

                AddRecords(record, variable);
            }
        }

        context = new WorkerContext(filePath, rootNode, namespaces, rootRecord, recordsByNode, entries);
    }

    private static FileStream GetFileStream(string filePath, bool writeAccess)
    {
        if (!writeAccess)
            return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);

        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        return new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
    }

    private static (XDocument doc, XmlNamespaceManager namespaceManager) Load(Stream stream, Dictionary<string, string> namespaces)
    {
        var doc = XDocument.Load(stream, LoadOptions.None);
        var namespaceManager = new XmlNamespaceManager(new NameTable());
        LoadNamespaces(namespaces, namespaceManager);
        return (doc, namespaceManager);
    }

    private static void LoadNamespaces(Dictionary<string, string> namespaces, XmlNamespaceManager namespaceManager)
    {
        foreach (var (prefix, uri) in namespaces)
            namespaceManager.AddNamespace(prefix, uri);
    }

    /// <summary>
    /// The name of the document element (a new file's root) from the first step of the path ("prefix:name").
    /// </summary>
    private static (XName name, Exception error) ReadRootName(string path, Dictionary<string, string> namespaces)
    {
        try
        {
            var step = (path ?? string.Empty).Trim('/').Split('/')[0];
            if (step.Length == 0)
                throw new FormatException("The document element has no path (the name of the root element).");
            return (GetName(step, namespaces), null);
        }
        catch (Exception ex) when (ex is FormatException || ex is XmlException || ex is KeyNotFoundException)
        {
            return (null, ex);
        }
    }

    private static XName GetName(string step, Dictionary<string, string> namespaces)
    {
        var colon = step.IndexOf(':');
        if (colon < 0)
            return XName.Get(XmlConvert.VerifyNCName(step));
        var prefix = step.Substring(0, colon);
        if (!namespaces.TryGetValue(prefix, out var uri))
            throw new KeyNotFoundException($"The namespace prefix '{prefix}' is not defined.");
        return XName.Get(XmlConvert.VerifyNCName(step.Substring(colon + 1)), uri);
    }

    /// <summary>
    /// Finds the elements and attributes of the records below the document element (a record's path is relative to its parent's element).
    /// </summary>
    private static void FillXElementCache(XmlNodeRecord record, XElement element, Dictionary<string, string> namespaces)
    {
        CurrentNamespaces = namespaces;
        record.XmlObject = element;
        record.Error = null;
        if (element == null)
            return;

        var resolver = new XmlNamespaceManager(new NameTable());
        LoadNamespaces(namespaces, resolver);
        foreach (var child in record.ChildRecords)
        {
            XObject found = null;
            try
            {
                found = ((IEnumerable<object>)element.XPathEvaluate(child.Path, resolver)).OfType<XObject>().FirstOrDefault();
            }
            catch (Exception ex) when (ex is XPathException || ex is InvalidCastException)
            {
                child.Error = ex;
            }

            if (found is XElement childElement)
            {
                FillXElementCache(child, childElement, namespaces);
            }
            else
            {
                child.XmlObject = found;
                foreach (var grandChild in child.ChildRecords)
                    FillXElementCache(grandChild, null, namespaces);
            }
        }
    }

    private CodabixNodeValue CreateNodeValueAndLog(XmlNodeRecord record)
    {
        var text = record.XmlObject switch
        {
            XElement element => element.Value,
            XAttribute attribute => attribute.Value,
            _ => null
        };

        if (text == null)
            return BadValueAndLog(record.Node, record.Error?.Message ?? $"The path '{record.Path}' is not found in the XML file.");
        return ConvertAndLog(record.Node, text);
    }

    private CodabixNodeValue GetValueFromXmlAndLog(XDocument doc, XmlNamespaceManager namespaceManager, object nodeSettings)
    {
        var path = nodeSettings as string;
        try
        {
            var result = doc.XPathEvaluate(path, namespaceManager);
            var text = result switch
            {
                IEnumerable<object> objects => objects.OfType<XObject>().Select(o => o switch
                {
                    XAttribute a => a.Value,
                    XElement e => e.Value,
                    XText t => t.Value,
                    XComment c => c.Value,
                    XProcessingInstruction p => p.Data,
                    _ => null
                }).FirstOrDefault(),
                bool or double or string => Convert.ToString(result, CultureInfo.InvariantCulture),
                _ => null
            };
            if (text == null)
                return BadValueAndLog(null, $"The path '{path}' is not found in the XML file.");
            return new CodabixNodeValue(text);
        }
        catch (Exception ex) when (ex is XPathException || ex is ArgumentException)
        {
            return BadValueAndLog(null, ex.Message);
        }
    }

    private CodabixNodeValue ConvertAndLog(ICodabixNode node, string text)
    {
        var valueType = node.ValueType;
        if (valueType == null || valueType.IsArray || valueType.TypeCode == CodabixTypeCode.String)
            return new CodabixNodeValue(text);

        try
        {
            var underlyingType = valueType.UnderlyingType;
            object value = underlyingType == typeof(DateTime)
                ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal)
                : underlyingType == typeof(TimeSpan) ? XmlConvert.ToTimeSpan(text) : Convert.ChangeType(text.Trim(), underlyingType, CultureInfo.InvariantCulture);
            return new CodabixNodeValue(value);
        }
        catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
        {
            return BadValueAndLog(node, $"The value '{text}' is no {valueType.Name}: {ex.Message}");
        }
    }

    private CodabixNodeValue BadValueAndLog(ICodabixNode node, string message)
    {
        Log((node != null ? $"{node.Name}: " : string.Empty) + message, CodabixRuntimeLogCategory.Warning);
        return new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, message));
    }

    private static string ToXmlText(object value) => value switch
    {
        null => string.Empty,
        DateTime dateTime => XmlConvert.ToString(dateTime, XmlDateTimeSerializationMode.Utc),
        TimeSpan timeSpan => XmlConvert.ToString(timeSpan),
        bool boolean => XmlConvert.ToString(boolean),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture)
    };

    /// <summary>
    /// Writes the value into the record's element or attribute; a missing one is created below its parent's element.
    /// </summary>
    private CodabixNodeValueStatus? WriteCachedElementValue(CodabixNodeValue nodeValue, XmlNodeRecord record)
    {
        try
        {
            if (record.XmlObject == null)
                record.XmlObject = CreateXObject(record);

            var text = ToXmlText(nodeValue.Value);
            if (record.XmlObject is XAttribute attribute)
                attribute.Value = text;
            else
                ((XElement)record.XmlObject).Value = text;
            return new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null);
        }
        catch (Exception ex) when (ex is FormatException || ex is XmlException || ex is KeyNotFoundException || ex is InvalidOperationException)
        {
            Log($"{record.Node?.Name}: {ex.Message}", CodabixRuntimeLogCategory.Warning);
            return new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
        }
    }

    private XObject CreateXObject(XmlNodeRecord record)
    {
        if (record.Parent == null)
            throw new InvalidOperationException("The document element is missing.");
        if (record.Parent.XmlObject == null)
            record.Parent.XmlObject = CreateXObject(record.Parent);
        if (record.Parent.XmlObject is not XElement element)
            throw new InvalidOperationException($"The path '{record.Parent.Path}' is an attribute, not an element.");

        var namespaces = CurrentNamespaces;
        var steps = record.Path.Split('/');
        for (int i = 0; i < steps.Length; i++)
        {
            if (steps[i].StartsWith("@", StringComparison.Ordinal) && i == steps.Length - 1)
            {
                var attribute = new XAttribute(GetName(steps[i].Substring(1), namespaces), string.Empty);
                element.Add(attribute);
                return attribute;
            }

            var name = GetName(steps[i], namespaces);
            var child = element.Element(name);
            if (child == null)
            {
                child = new XElement(name);
                element.Add(child);
            }
            element = child;
        }

        return element;
    }

    [ThreadStatic]
    private static Dictionary<string, string> CurrentNamespaces;

    private CodabixNodeValueStatus? WriteValueToXmlAndLog(XDocument doc, XmlNamespaceManager namespaceManager, object nodeSettings, CodabixNodeValue nodeValue)
    {
        var path = nodeSettings as string;
        try
        {
            var target = ((IEnumerable<object>)doc.XPathEvaluate(path, namespaceManager)).OfType<XObject>().FirstOrDefault();
            if (target == null)
                throw new InvalidOperationException($"The path '{path}' is not found in the XML file.");

            var text = ToXmlText(nodeValue.Value);
            if (target is XAttribute attribute)
                attribute.Value = text;
            else
                ((XElement)target).Value = text;
            return new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null);
        }
        catch (Exception ex) when (ex is XPathException || ex is InvalidCastException || ex is InvalidOperationException || ex is ArgumentException)
        {
            Log($"{path}: {ex.Message}", CodabixRuntimeLogCategory.Warning);
            return new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
        }
    }

    private XDocument LoadOrCreate(string filePath, WorkerContext context, out XmlNamespaceManager namespaceManager)
    {
        if (File.Exists(filePath) && new FileInfo(filePath).Length > 0)
        {
            using var stream = GetFileStream(filePath, writeAccess: false);
            XDocument doc;
            (doc, namespaceManager) = Load(stream, context.Namespaces);
            return doc;
        }

        var (rootname, ex) = ReadRootName(context.RootRecord.Path, context.Namespaces);
        if (ex != null)
            throw ex;
        namespaceManager = new XmlNamespaceManager(new NameTable());
        LoadNamespaces(context.Namespaces, namespaceManager);
        return new XDocument(new XElement(rootname));
    }

    /// <summary>
    /// Explicit Read: the values of the file go into the nodes.
    /// </summary>
    private void SubscribeAndReadInternal(CustomWorkItem item)
    {
        var context = item.Context;
        XDocument doc;
        XmlNamespaceManager namespaceManager;
        using (var stream = GetFileStream(context.FilePath, writeAccess: false))
            (doc, namespaceManager) = Load(stream, context.Namespaces);
        FillXElementCache(context.RootRecord, doc.Root, context.Namespaces);

        var values = context.RecordsByNode.Select(pair => new CodabixWriteNodeValueTuple(pair.Key, CreateNodeValueAndLog(pair.Value))).ToList();
        foreach (var (node, path, _) in context.Entries)
            values.Add(new CodabixWriteNodeValueTuple(node, GetValueFromXmlAndLog(doc, namespaceManager, path)));

        WriteReadValuesToCodabix(values);
    }

    private static string GetSubscriptionXmlFilePath(string filePath) =>
        Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + ".subscription" + Path.GetExtension(filePath));

    /// <summary>
    /// Explicit CreateCopy: the subscription file, a copy of the XML file, takes the values before the file is replaced.
    /// </summary>
    private void CreateSubscriptionXmlFilePath(CustomWorkItem item)
    {
        var filePath = item.Context.FilePath;
        var subscriptionFilePath = GetSubscriptionXmlFilePath(filePath);
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        if (File.Exists(filePath))
            File.Copy(filePath, subscriptionFilePath, true);
        else
            File.Delete(subscriptionFilePath);
    }

    /// <summary>
    /// Explicit Write: the node values go into the subscription copy, which then replaces the XML file.
    /// </summary>
    private void WriteValueToXmlAndRemoveSubscriptionXmlFile(CustomWorkItem item)
    {
        var context = item.Context;
        var subscriptionFilePath = GetSubscriptionXmlFilePath(context.FilePath);
        var doc = LoadOrCreate(subscriptionFilePath, context, out var namespaceManager);
        FillXElementCache(context.RootRecord, doc.Root, context.Namespaces);

        var errors = new List<string>();
        foreach (var (node, path, value) in context.Entries)
        {
            if (value == null)
                continue;
            var status = context.RecordsByNode.TryGetValue(node, out var record)
                ? WriteCachedElementValue(value, record)
                : WriteValueToXmlAndLog(doc, namespaceManager, path, value);
            if (status?.IsBad() == true)
                errors.Add($"{node.Name}: {status.Value.StatusText}");
        }

        doc.Save(context.FilePath, SaveOptions.None);
        File.Delete(subscriptionFilePath);
        if (errors.Count > 0)
            throw new InvalidOperationException(string.Join(Environment.NewLine, errors));
    }

    /// <summary>
    /// Browse: creates a variable for each element and attribute of the file that has none yet (an element with children
    /// or attributes as a folder, any other as a value node), with its name as the path.
    /// </summary>
    private async Task Browse()
    {
        WorkerContext context;
        using (await EntityService.LockReadAsync())
        {
            GetReadWriteNodeActionTag(out context, false, false);
        }

        // the worker reads the file, as it does for Load and Save (without a licence it answers with its error)
        var read = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var item = new CustomWorkItem(CustomWorkItemKind.Browse) { Context = context, Completed = error => _ = error == null ? read.TrySetResult() : read.TrySetException(error) };
        if (!QueueCustomWorkerItem(item))
            throw new InvalidOperationException("Queueing custom worker item failed, channel might not be running.");
        await read.Task;

        var root = CreateNodeDefinition(context.RootRecord.XmlObject, null);
        using (var nodeLock = EntityService.LockWrite())
        {
            AddNodes(nodeLock, Channel.Variables.Binding.Node, root.Children);
        }
    }

    /// <summary>
    /// Browse on the worker: the file's document element goes into the root record.
    /// </summary>
    private void BrowseInternal(CustomWorkItem item)
    {
        using var stream = GetFileStream(item.Context.FilePath, writeAccess: false);
        item.Context.RootRecord.XmlObject = Load(stream, item.Context.Namespaces).doc.Root;
    }

    /// <summary>
    /// Creates the nodes of the definitions below the parent node (the channel's variables are bound to them) where the parent
    /// has no node with the definition's path yet.
    /// </summary>
    private static void AddNodes(ICodabixNodeLock nodeLock, ICodabixNode parent, List<NodeDefinition> definitions)
    {
        foreach (var definition in definitions)
        {
            var node = parent.Children.FirstOrDefault(n => n.Path as string == definition.Path) ?? nodeLock.CreateNode(new CodabixNodeStructure
            {
                ParentIdentifier = parent.Identifier,
                Name = definition.Name.Replace("[", "_").Replace("]", string.Empty).TrimStart('@'),
                Type = definition.NodeType,
                ValueType = definition.ValueType,
                Path = definition.Path,
                PathType = CodabixType.GetType(CodabixTypeCode.String),
            });

            if (definition.Children != null)
                AddNodes(nodeLock, node, definition.Children);
        }
    }

    private static NodeDefinition CreateNodeDefinition(XObject xmlObject, string path)
    {
        if (xmlObject is XAttribute attribute)
            return new NodeDefinition("@" + attribute.Name.LocalName, path ?? "@" + attribute.Name.LocalName, attribute.Value, null);

        var element = (XElement)xmlObject;
        var children = new List<NodeDefinition>();
        foreach (var childAttribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            children.Add(CreateNodeDefinition(childAttribute, null));
        foreach (var group in element.Elements().GroupBy(e => e.Name))
        {
            int index = 0;
            foreach (var childElement in group)
            {
                index++;
                var name = group.Key.LocalName + (group.Count() > 1 ? "[" + index + "]" : string.Empty);
                children.Add(CreateNodeDefinition(childElement, name));
            }
        }

        // an element without attributes and child elements is a value node
        return children.Count == 0
            ? new NodeDefinition(element.Name.LocalName, path ?? element.Name.LocalName, element.Value, null)
            : new NodeDefinition(element.Name.LocalName, path ?? element.Name.LocalName, null, children);
    }

    private sealed partial class NodeDefinition
    {
        public NodeDefinition(string name, string path, string value, List<NodeDefinition> children)
        {
            this.name = name;
            this.Path = path;
            this.value = value;
            this.children = children;
            this.nodeType = children != null ? CodabixNodeType.Folder : CodabixNodeType.Value;
            this.valueType = children != null ? null : CodabixType.GetType(
                long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _) ? CodabixTypeCode.Int64
                : double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? CodabixTypeCode.Double
                : bool.TryParse(value, out _) ? CodabixTypeCode.Boolean : CodabixTypeCode.String);
        }

        public string Name => name;

        public string Path { get; }

        public CodabixNodeType NodeType => nodeType;

        public CodabixType ValueType => valueType;

        public List<NodeDefinition> Children => children;
    }

    private sealed partial class XmlNodeRecord
    {
        public XmlNodeRecord(ICodabixNode node, string path, XmlNodeRecord parent)
        {
            this.node = node;
            this.path = path;
            this.Parent = parent;
            this.childRecords = new List<XmlNodeRecord>();
        }

        public XmlNodeRecord Parent { get; }

        public ICodabixNode Node => node;

        public List<XmlNodeRecord> ChildRecords => childRecords;

        public XObject XmlObject
        {
            get => xmlObject;
            set => xmlObject = value;
        }

        public Exception Error
        {
            get => error;
            set => error = value;
        }
    }
}
