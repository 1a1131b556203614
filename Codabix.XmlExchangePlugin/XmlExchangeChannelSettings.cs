/*
 * Defines the stored settings of an XML Exchange channel (file path, exchange mode, namespaces)
 * and a channel worker that reads and writes node values in that XML file. On each connection
 * check the worker reloads the settings, expands the path and verifies read access, then sets the
 * channel status to Open or Error. CanProcessReadsAndWrites stores the current exchange mode and
 * returns false in Explicit mode. Read and write jobs receive a WorkerContext as their category
 * tag. Each pass loads the file, fills the element cache from the document root, and resolves
 * every node from that cache or by XML lookup. In Explicit mode, work goes through
 * SubscribeAndRead, which queues a CustomWorkItem and awaits the result that
 * HandleCustomWorkerItem reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Lorvirix;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.Plugin;
using Codabix.XmlExchangePlugin;


/// <summary>
/// Collection of channel settings for XML Exchange channel item.
/// </summary>
[CodabixEntityResources(typeof(ResourceStrings))]
sealed class XmlExchangeChannelSettings : CodabixExchangeChannelSettings
{
    /// <summary>
    /// Gets or sets the path of the XML file.
    /// </summary>
    [CodabixEntity(DefaultValue = @"%CodabixProjectDir%/userdata/file.xml", Order = 10)]
    public System.String FilePath
    {
        get
        {
            return GetValue<System.String>(nameof(FilePath), null);
        }
        set
        {
            SetValue(nameof(FilePath), value);
        }
    }



    /// <summary>
    /// Implicit is both the declared entity default and the getter's fallback, so an unset mode
    /// behaves as Implicit.
    /// </summary>
    [CodabixEntity(DefaultValue = XmlExchangeMode.Implicit, Order = 20)]
    public XmlExchangeMode ExchangeMode
    {
        get
        {
            return GetValue(nameof(ExchangeMode), XmlExchangeMode.Implicit);
        }
        set
        {
            SetValue(nameof(ExchangeMode), value);
        }
    }


    /// <summary>
    /// A constant-key child object that has only a getter; the namespace prefixes that the worker
    /// uses come from the WorkerContext, not from this property directly.
    /// </summary>
    [CodabixEntity(KeyType = CodabixEntityKeyType.Constant, Name = "Namespaces", Order=30)]
    public CodabixEntityObject Namespaces
    {
        get
        {
            return GetValue<CodabixEntityObject>(nameof(Namespaces), null);
        }
    }
}

sealed partial class XmlExchangeVariable : CodabixBasicModuleVariable<XmlExchangeVariable>
{
    protected override CodabixEntityType EntityType => GetEntityTypeDirectly();
}

sealed partial class XmlExchangeChannelWorker : CodabixBasicChannelWorker<XmlExchangeVariables, XmlExchangeVariable, object>
{

    /// <summary>
    /// Obtained with "as", so it is null when the channel's settings object is of another type.
    /// </summary>
    private readonly XmlExchangeChannelSettings _settings;
    /// <summary>
    /// When this has a value, every connection check reports a simulated error carrying this code
    /// and never touches the file.
    /// </summary>
    private readonly long? _fixedErrorCode;
    /// <summary>
    /// Written by CanProcessReadsAndWrites and read by SubscribeAndRead to decide whether work
    /// items other than Read are allowed.
    /// </summary>
    private XmlExchangeMode _exchangeMode;


     public XmlExchangeChannelWorker(XmlExchangeChannel channel, long? fixedErrorCode = null): base("XmlExchangeChannel", channel)
    {
        _settings = channel.Settings as XmlExchangeChannelSettings;
        _fixedErrorCode = fixedErrorCode;
    }

    protected override bool CanMergeWriteJobs => true;

    protected override bool CanProcessReadsAndWrites(ICodabixNodeLock worker)
    {
        // Settings are reloaded here so that a mode changed since the last pass takes effect
        // before jobs are accepted.
        _settings.Load();
        _exchangeMode = _settings.ExchangeMode;
        if (_settings.ExchangeMode == XmlExchangeMode.Explicit)
            return false;
        return true;
    }

    protected override void CloseConnectionCore(ConnectionState connection)
    {

    }

    protected override void CheckConnectionAndUpdateStatus(ConnectionState connection, bool isInitialCheck)
    {
        // A connection left in error by the previous check is closed before it is checked again.
        if (connection.ConnectionErrorState != null)
        {
            CloseConnection(connection);
        }

        if (_fixedErrorCode != null)
        {
            // With a code of 42, the status message becomes "simulated error:42".
            var message = $"simulated error:{_fixedErrorCode.Value}";
            connection.ConnectionErrorState = new Exception(message);
            UpdateChannelStatus(CodabixBasicChannelState.Error, message);
            return;
        }

        try
        {
            string filepath;
            //Mit der Entity-Service aus dem Basisobjekt lauft alle Zugriffe auf die Entity-Daten synchron an.
            using (ICodabixNodeLock lockObject = EntityService.LockRead())
            {
                //Lade alle Entity-Daten von der Festplatte, normalerweise sind sie bereits geladen, wir stellen hier nur sicher, dass sie auch wirklich geladen sind.
                _settings.Load();
                // Only the raw path is copied inside the read lock; expanding and checking it
                // happen after the lock is released.
                filepath = _settings.FilePath;
            }
            // Environment variables written as %NAME% are expanded first, and the result is then
            // made absolute against the process's current directory. Any exception from this or
            // from the access check lands in the catch below.
            filepath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(filepath));
            Codabix.IO.CodabixPath.VerifyReadAccess(filepath);

            UpdateChannelStatus(CodabixBasicChannelState.Open, "Channel is connected.");
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // Storing the exception makes the next check close the connection first, and makes
            // HandleCustomWorkerItem complete queued items with this error.
            connection.ConnectionErrorState = ex;
            UpdateChannelStatus(CodabixBasicChannelState.Error, ex.Message);
        }

    }

    protected override object GetReadWriteNodeActionTag()
    {
        // The context built here becomes the jobCategoryTag that ReadValuesFromDevice and
        // WriteValuesToDevice cast back to WorkerContext.
        GetReadWriteNodeActionTag(out WorkerContext valueCache, true, false);
        return valueCache;
    }

    protected override IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState connection, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixType type, CodabixNodeValue? value)> jobs, object jobCategoryTag)
    {
        var valueCache = (WorkerContext)jobCategoryTag;
        var nodeValues = new CodabixNodeValue[jobs.Count];
        // If loading fails, doc stays null, so the per-job lookup below is skipped and every job
        // keeps the shared Bad value.
        XDocument doc = null;
        XmlNamespaceManager xmlNamespaceManager = null;
        Dictionary<string, string> namespaces = valueCache.Namespaces;
        try
        {
            var fileStream = GetFileStream(valueCache.FilePath, writeAccess: false);
            using (fileStream)
            {
                (doc, xmlNamespaceManager) = Load(fileStream, namespaces);
            }

            // The record cache is refreshed from the newly loaded root before any job looks up its
            // node in RecordsByNode.
            FillXElementCache(valueCache.RootRecord, doc.Root, namespaces);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // A single Bad value carrying the exception message is shared by every job in this
            // pass.
            var error = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
            for (int jobIndex = 0; jobIndex < nodeValues.Length; jobIndex++)
            {
                nodeValues[jobIndex] = error;
            }
        }

        if (doc != null)
        {
            for (int jobIndex = 0; jobIndex < jobs.Count; jobIndex++)
            {
                var (node, nodeSettings, _, _, _) = jobs[jobIndex];
                // A node that has a cached record takes its value from it; any other node is
                // resolved by evaluating its own settings against the document.
                if (valueCache.RecordsByNode.TryGetValue(node, out var cachedElement))
                {
                    nodeValues[jobIndex] = CreateNodeValueAndLog(cachedElement);
                    continue;
                }

                nodeValues[jobIndex] = GetValueFromXmlAndLog(doc, xmlNamespaceManager, nodeSettings);
            }
        }

        var result = new List<CodabixWriteNodeValueTuple>();
        for (int jobIndex = 0; jobIndex < jobs.Count; jobIndex++)
        {
            var (node, _, _, _, subscriptionNodeValue) = jobs[jobIndex];
            var nodeValue = nodeValues[jobIndex];
            // Only changed values are returned. For example, with three jobs where one value
            // equals its subscription value, two tuples come back; a job with no subscription
            // value is always returned.
            if (subscriptionNodeValue == null || !SubscriptionNodeValueEquals(nodeValue, subscriptionNodeValue))
            {
                result.Add(new CodabixWriteNodeValueTuple(node, nodeValue, null));
            }
        }

        return result;
    }

    protected override IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(ConnectionState connection, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixNodeValue value, object? tag)> jobs, object jobCategoryTag)
    {
        var valueCache = (WorkerContext)jobCategoryTag;
        var errors = new CodabixNodeValueStatus?[jobs.Count];

        try
        {
            var namespaces = valueCache.Namespaces;
            using (var fileStream = GetFileStream(valueCache.FilePath, writeAccess: true))
            {
                XDocument doc;
                XmlNamespaceManager xmlNamespaceManager;

                // An empty file gets a new document whose root name is derived from the root
                // record's path. A fresh namespace manager then receives the configured prefixes.
                if (fileStream.Length == 0)
                {
                    var (rootname, ex) = ReadRootName(valueCache.RootRecord.Path, namespaces);
                    if (ex != null)
                    {
                        // The message names the root path that could not be turned into an element
                        // name, followed by the parser's message.
                        throw new ArgumentException($"{nameof(XmlExchangeChannel)}=>{nameof(WriteValuesToDevice)}=>GetPathGroups [{valueCache.RootRecord.Path}]\n{ex.Message}");
                    }

                    doc = new XDocument(new XElement(rootname));
                    xmlNamespaceManager = new XmlNamespaceManager(new NameTable());

                    LoadNamespaces(namespaces, xmlNamespaceManager);
                }
                else
                {
                    (doc, xmlNamespaceManager) = Load(fileStream, namespaces);
                }

                // The cache is filled after the document is chosen, so both new and loaded
                // documents are resolved the same way.
                FillXElementCache(valueCache.RootRecord, doc.Root, namespaces);

                for (int jobIndex = 0; jobIndex < jobs.Count; jobIndex++)
                {
                    var (node, nodeSettings, _, nodeValue, _) = jobs[jobIndex];
                    if (valueCache.RecordsByNode.TryGetValue(node, out var cachedElement))
                    {
                        // Cached nodes are written through their record; the rest are written by
                        // locating their element from the node settings.
                        errors[jobIndex] = WriteCachedElementValue(nodeValue, cachedElement);
                        continue;
                    }
                    errors[jobIndex] = WriteValueToXmlAndLog(doc, xmlNamespaceManager, nodeSettings, nodeValue);
                }

                //leere memorystream erstellen
                using (var memory = new MemoryStream())
                {
                    //docs speichern in memorystream
                    doc.Save(memory, SaveOptions.None);
                    //memorystream an null speuelen
                    memory.Seek(0, SeekOrigin.Begin);
                    //filestream an null spuelen
                    fileStream.Seek(0, SeekOrigin.Begin);
                    //filestream auf null zuruecksetzen
                    fileStream.SetLength(0);
                    //memory in filestream
                    memory.CopyTo(fileStream);
                }
            }
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // Any failure, including one during saving, gives every job the same Bad status, even
            // jobs whose value was already applied.
            var error = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
            for (int jobIndex = 0; jobIndex < errors.Length; jobIndex++)
            {
                errors[jobIndex] = error;
            }
        }
        return errors;
    }

    private async Task SubscribeAndRead(CustomWorkItemKind kind)
    {
        // Read is allowed in any mode, but every other kind requires that the last check found
        // Explicit mode.
        if (kind != CustomWorkItemKind.Read && _exchangeMode != XmlExchangeMode.Explicit)
            throw new InvalidOperationException($"{ nameof(XmlExchangeChannel) }.{ nameof(SubscribeAndRead) } can only be executed in explicit mode.");

        WorkerContext valueCache;
        using (var nodeLock = await EntityService.LockReadAsync())
        {
            // The context is built under the async read lock; both flags are true for every kind
            // except Read.
            GetReadWriteNodeActionTag(out valueCache, kind != CustomWorkItemKind.Read, kind != CustomWorkItemKind.Read);
        }

        // RunContinuationsAsynchronously stops the awaiting caller from resuming on the worker
        // thread that invokes Completed.
        var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var item = new CustomWorkItem(kind);
        item.Completed = error =>
        {
            if (error != null)
                tcs.SetException(error);
            else
                tcs.SetResult();
        };
        item.Context = valueCache;
        // A false result means the item will never run, so an exception is thrown instead of
        // awaiting a task that cannot finish.
        var queued = QueueCustomWorkerItem(item);
        if (!queued)
        {
            throw new InvalidOperationException("Queueing custom worker item failed, channel might not be running.");
        }

        await tcs.Task;
    }

    protected override void HandleCustomWorkerItem(ConnectionState connection, object item)
    {
        var worker = (CustomWorkItem)item;
        Exception connectionError = null;
        // When the connection is already in error, the item is not executed and completes with
        // that stored error.
        if (connection.ConnectionErrorState != null)
        {
            connectionError = connection.ConnectionErrorState;
        }
        else
        {
            try
            {
                if (worker.Kind == CustomWorkItemKind.Read)
                {
                    SubscribeAndReadInternal(worker);
                }
                else if (worker.Kind == CustomWorkItemKind.Write)
                {
                    WriteValueToXmlAndRemoveSubscriptionXmlFile(worker);
                }

                else if (worker.Kind == CustomWorkItemKind.CreateCopy)
                {
                    CreateSubscriptionXmlFilePath(worker);
                }
                else if (worker.Kind == CustomWorkItemKind.Browse)
                {
                    BrowseInternal(worker);
                }
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                connectionError = ex;
            }
        }

        // Completed runs once per item, with null on success; a kind that matches no branch also
        // completes with null.
        worker.Completed(connectionError);
    }

    /// <summary>
    /// Carries the kind of work, the callback that finishes the awaiting task, and the
    /// WorkerContext captured when the item was queued.
    /// </summary>
    private sealed class CustomWorkItem
    {
        private readonly CustomWorkItemKind kind;
        private Action<Exception> completed;
        private WorkerContext context;

        public CustomWorkItem(CustomWorkItemKind kind)
        {
            this.kind = kind;
        }

        public CustomWorkItemKind Kind => kind;

        public Action<Exception> Completed
        {
            get => completed;
            set => completed = value;
        }

        public WorkerContext Context
        {
            get => context;
            set => context = value;
        }
    }

    private sealed partial class NodeDefinition
    {
        private List<NodeDefinition> children;
        private string name;
        private CodabixNodeType nodeType;
        private CodabixType valueType;
        private string value;
    }

    private sealed partial class XmlNodeRecord
    {
        private ICodabixNode node;
        private string path;
        private List<XmlNodeRecord> childRecords;
        private XObject xmlObject;
        private Exception error;
        private CodabixNodeValue value;

        /// <summary>
        /// Used when writing to an empty file to derive the root element name.
        /// </summary>
        public string Path => path;
    }

    /// <summary>
    /// Groups the state of one read or write pass so that it can travel as the job category tag or
    /// as a work item's context.
    /// </summary>
    private struct WorkerContext
    {
        public WorkerContext(string filePath, ICodabixNode node, Dictionary<string, string> namespaces, XmlNodeRecord rootRecord, IDictionary<ICodabixNode, XmlNodeRecord> recordsByNode, List<(ICodabixNode node, string path, CodabixNodeValue value)> entries)
        {
            FilePath = filePath;
            Node = node;
            Namespaces = namespaces;
            RootRecord = rootRecord;
            RecordsByNode = recordsByNode;
            Entries = entries;
        }

        public string FilePath { get; }

        public ICodabixNode Node { get; }

        public Dictionary<string, string> Namespaces { get; }

        public XmlNodeRecord RootRecord { get; }

        /// <summary>
        /// Maps each node to its record, and is consulted after FillXElementCache so that cached
        /// nodes skip the per-node XML lookup.
        /// </summary>
        public IDictionary<ICodabixNode, XmlNodeRecord> RecordsByNode { get; }

        public List<(ICodabixNode node, string path, CodabixNodeValue value)> Entries { get; }
    }
}
