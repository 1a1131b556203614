using System.Runtime.CompilerServices;
using Codabix;
using Jurassic;
using Jurassic.Library;

// codabix.findNode(path[, throwIfNotFound]), codabix.writeNodeValueAsync(node, value), codabix.rootNode,
// codabix.subscribeNodes/unsubscribeNodes (SubscriptionModule); node objects.
internal sealed partial class NodeScriptObject2
{
    private readonly ConditionalWeakTable<ICodabixNode, BoxedValue<NodeScriptObject.CallbackRegistry>> nodeObjects = new();

    private NodeScriptObject nodePrototype;

    private NodeIdentifierObject identifierPrototype;

    private ContextMenuPrototype contextMenuPrototype;

    private SubscriptionModule subscriptionPrototype;

    private UnsupportedFunction blobConstructor;

    private ValueConverterFunction nodeValueConstructor;

    partial void InitializeMembers()
    {
        nodePrototype = new NodeScriptObject(this);
        identifierPrototype = new NodeIdentifierObject(runtime);
        contextMenuPrototype = new ContextMenuPrototype(runtime);
        runtime.DefineMember(this, "findNode", FindNode, 2);
        runtime.DefineMember(this, "writeNodeValueAsync", WriteNodeValue, 2);
        subscriptionPrototype = new SubscriptionModule(this);
        blobConstructor = new UnsupportedFunction(this, new BlobPrototype(this));
        nodeValueConstructor = new ValueConverterFunction(this, new NodeTypeFactory(this));
        InitializeTypes();
        runtime.DefineMember(this, "subscribeNodes", subscriptionPrototype.Subscribe, 3);
        runtime.DefineMember(this, "unsubscribeNodes", subscriptionPrototype.Unsubscribe, 1);
        runtime.DefineAccessor(this, "rootNode", thisObject => GetNodeObject(GetCurrentLock().RootNode), null, true);
    }

    /// <summary>The Blob constructor (the global Blob).</summary>
    public UnsupportedFunction GetBlobConstructor() => blobConstructor;

    /// <summary>The NodeValue constructor (the global NodeValue).</summary>
    public ValueConverterFunction GetNodeValueConstructor() => nodeValueConstructor;

    public NodeIdentifierObject GetIdentifierPrototype() => identifierPrototype;

    public ContextMenuPrototype GetContextMenuPrototype() => contextMenuPrototype;

    /// <summary>The script object of a node (one per node and script).</summary>
    public BoxedValue<NodeScriptObject.CallbackRegistry> GetNodeObject(ICodabixNode node)
    {
        return nodeObjects.GetValue(node, n => new BoxedValue<NodeScriptObject.CallbackRegistry>(nodePrototype, new NodeScriptObject.CallbackRegistry(n)));
    }

    private object FindNode(object thisObject, object[] arguments)
    {
        bool throwIfNotFound = arguments.Length > 1 && TypeConverter.ToBoolean(arguments[1]);
        ICodabixNode node = ResolveNode(arguments.Length > 0 ? arguments[0] : Undefined.Value, throwIfNotFound);
        return node == null ? Null.Value : GetNodeObject(node);
    }

    /// <summary>Writes a value ({ value, timestamp } or a plain value) to a node (a node object or path).</summary>
    private object WriteNodeValue(object thisObject, object[] arguments)
    {
        ICodabixNode node = ResolveNode(arguments.Length > 0 ? arguments[0] : Undefined.Value, true);
        CodabixNodeValue value = ToNodeValue(arguments.Length > 1 ? arguments[1] : Undefined.Value);
        ICodabixNodeLock nodeLock = GetCurrentLock();
        if (nodeLock.ScheduleActionRequiredForWritingValues)
        {
            nodeLock.WriteNodeValuesScheduled(new CodabixWriteNodeValueTuple(node, value));
        }
        else
        {
            // not WriteNodeValues: it gives up the node lock while the write runs, and a call into the script that takes it
            // meanwhile waits for the session's lock this call holds (the write never gets the node lock back: a dead lock)
            var written = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>(TaskCreationOptions.RunContinuationsAsynchronously);
            nodeLock.WriteNodeValuesWithCallback(new[] { new CodabixWriteNodeValueTuple(node, value) }, written.SetResult);
            return runtime.CreatePromise(async () => (await written.Task)[0] is { } status && status.IsBad()
                ? throw new JavaScriptException(ErrorType.Error, "The value could not be written: " + status.StatusText)
                : Undefined.Value);
        }
        return Engine.Promise.Resolve(Undefined.Value);
    }
}
