using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Codabix;
using Jurassic;
using Jurassic.Library;

// The node object of scripts: its properties, getChild, readValueAsync, the value/property/children listeners, value
// converters, command handlers and readers the script adds to the node (removed when the script stops).
internal sealed partial class NodeScriptObject
{
    public sealed partial class CallbackRegistry
    {
        public ICodabixNode GetNode() => _Node;

        public bool IsReleased() => _IsReleased;

        public BoxedValue<NodeIdentifierObject.NodeIdentifierWrapper> GetIdentifier(NodeScriptObject2 owner)
        {
            return _Identifier ??= new BoxedValue<NodeIdentifierObject.NodeIdentifierWrapper>(owner.GetIdentifierPrototype(), new NodeIdentifierObject.NodeIdentifierWrapper(_Node.Identifier));
        }

        public IDictionary<FunctionInstance, EventSubscription> ValueChanged => _ValueChangedSubscriptions;

        public IDictionary<FunctionInstance, EventSubscription> PropertyChanged => _PropertyChangedSubscriptions;

        public IDictionary<FunctionInstance, EventSubscription> ChildrenChanged => _ChildrenChangedSubscriptions;

        public IDictionary<FunctionInstance, EventSubscription> Converters => _ConverterSubscriptions;

        public IDictionary<ObjectInstance, EventSubscription> Readers => _ReaderSubscriptions;

        public IDictionary<ObjectInstance, EventSubscription> Commands => _CommandSubscriptions;

        public void Release()
        {
            _IsReleased = true;
        }
    }

    private ICodabixNodeLock Lock => _Owner.GetCurrentLock();

    private object NodeOrNull(ICodabixNode node) => node == null ? Null.Value : _Owner.GetNodeObject(node);

    private static object Text(string value) => (object)value ?? Null.Value;

    private static object Number(double? value) => value.HasValue ? value.Value : Null.Value;

    private object GetIdentifier(CallbackRegistry registry) => registry.GetIdentifier(_Owner);

    private object GetName(CallbackRegistry registry) => Text(registry.GetNode().Name);

    private object GetDisplayName(CallbackRegistry registry) => Text(registry.GetNode().DisplayName);

    private object GetDescription(CallbackRegistry registry) => Text(registry.GetNode().Description);

    private object GetParent(CallbackRegistry registry) => NodeOrNull(registry.GetNode().Parent);

    private object GetChildren(CallbackRegistry registry)
    {
        ArrayInstance children = Engine.Array.New();
        foreach (ICodabixNode child in registry.GetNode().Children)
        {
            children.Push(_Owner.GetNodeObject(child));
        }
        return children;
    }

    private object GetPath(CallbackRegistry registry) => registry.GetNode().GetNodePath().ToString();

    private object GetNodeType(CallbackRegistry registry) => registry.GetNode().Type.ToString();

    private object GetValueType(CallbackRegistry registry) => Text(registry.GetNode().ValueType?.Name);

    private object GetUnit(CallbackRegistry registry) => Text(registry.GetNode().Unit);

    private object GetFormat(CallbackRegistry registry) => Text(registry.GetNode().Format);

    private object GetLocation(CallbackRegistry registry) => Text(registry.GetNode().Location);

    private object GetMinValue(CallbackRegistry registry) => Number(registry.GetNode().MinValue);

    private object GetHistoryOptions(CallbackRegistry registry) => registry.GetNode().HistoryOptions.ToString();

    private object GetMaxValue(CallbackRegistry registry) => Number(registry.GetNode().MaxValue);

    private object GetScalingFactor(CallbackRegistry registry) => Number(registry.GetNode().ScalingFactor);

    private object GetScalingOffset(CallbackRegistry registry) => Number(registry.GetNode().ScalingOffset);

    private object GetProperties(CallbackRegistry registry)
    {
        ICodabixNode node = registry.GetNode();
        ObjectInstance properties = Engine.Object.Construct();
        properties["token"] = Text(node.Token);
        properties["historyInterval"] = Number(node.HistoryInterval);
        properties["hysteresis"] = Number(node.Hysteresis);
        properties["maxValueAge"] = Number(node.MaxValueAge);
        properties["position"] = (double)node.Position;
        return properties;
    }

    private object GetIsReadOnly(CallbackRegistry registry) => registry.GetNode().IsReadOnly;

    private object GetIsDetached(CallbackRegistry registry) => registry.GetNode().IsDetached;

    private object GetStatus(CallbackRegistry registry) => Text(registry.GetNode().Value?.Status.StatusCode.ToString());

    private object GetRealValue(CallbackRegistry registry) => _Owner.ToScriptValue(registry.GetNode().RealValue);

    private object GetRealValueType(CallbackRegistry registry) => Text(registry.GetNode().RealValueType?.Name);

    private object GetLinkedNode(CallbackRegistry registry) => NodeOrNull(registry.GetNode().VirtualLinkDestination);

    private object GetValue(CallbackRegistry registry) => _Owner.ToScriptValue(registry.GetNode().Value);

    private object HasValueConverter(CallbackRegistry registry) => registry.Converters.Count > 0;

    private object GetReaderCount(CallbackRegistry registry) => (double)registry.Readers.Count;

    private object GetContextMenu(CallbackRegistry registry) => new BoxedValue<CallbackRegistry>(_Owner.GetContextMenuPrototype(), registry);

    /// <summary>getChild(name): the child node of that name, or null.</summary>
    private object GetChild(CallbackRegistry registry, object[] arguments)
    {
        string name = TypeConverter.ToString(arguments.Length > 0 ? arguments[0] : Undefined.Value);
        ICodabixNode child = registry.GetNode().FindNode((CodabixNodeQueryIdentifier)name, CodabixFindNodeOptions.Relative);
        return NodeOrNull(child);
    }

    /// <summary>readValueAsync(): reads the value from the node's device (or its last value) and resolves with it.</summary>
    private object ReadValueAsync(CallbackRegistry registry, object[] arguments)
    {
        var read = new TaskCompletionSource<CodabixNodeValue>(TaskCreationOptions.RunContinuationsAsynchronously);
        Lock.ReadNodeValuesWithCallback(new[] { registry.GetNode() }, null, values => read.TrySetResult(values.Count > 0 ? values[0] : null));
        return _Owner.GetRuntime().CreatePromise(() => read.Task, _Owner.ToScriptValue);
    }

    private object NodeToString(CallbackRegistry registry, object[] arguments) => "[Node " + registry.GetNode().GetNodePath() + "]";

    private object AddListener(CallbackRegistry registry, IDictionary<FunctionInstance, EventSubscription> listeners, object[] arguments, Func<ICodabixNode, Action<object>, Action> attach)
    {
        if (arguments.Length == 0 || arguments[0] is not FunctionInstance function)
        {
            throw new JavaScriptException(ErrorType.TypeError, "The listener must be a function.");
        }
        if (!listeners.ContainsKey(function))
        {
            Action detach = null;
            EventSubscription subscription = EventSubscription.Create(_Owner.GetRuntime(), function, null, () =>
            {
                detach?.Invoke();
                listeners.Remove(function);
            }, true);
            detach = attach(registry.GetNode(), eventObject => subscription.Invoke(new[] { eventObject }));
            listeners.Add(function, subscription);
        }
        return Undefined.Value;
    }

    private static object RemoveListener(IDictionary<FunctionInstance, EventSubscription> listeners, object[] arguments)
    {
        if (arguments.Length > 0 && arguments[0] is FunctionInstance function && listeners.TryGetValue(function, out var subscription))
        {
            subscription.Release();
            return true;
        }
        return false;
    }

    /// <summary>addValueChangedEventListener(listener): listener({ oldValue, newValue, isValueChanged }) on each new value.</summary>
    private object AddValueChangedEventListener(CallbackRegistry registry, object[] arguments) =>
        AddListener(registry, registry.ValueChanged, arguments, (node, call) => _Owner.GetRuntime().GetNodeEventSubscriber().AttachValueChanged(node, e =>
        {
            ObjectInstance eventObject = Engine.Object.Construct();
            eventObject["oldValue"] = _Owner.ToScriptValue(e.OldValue);
            eventObject["newValue"] = _Owner.ToScriptValue(e.NewValue);
            eventObject["isValueChanged"] = e.IsValueChanged;
            call(eventObject);
        }));

    private object RemoveValueChangedEventListener(CallbackRegistry registry, object[] arguments) => RemoveListener(registry.ValueChanged, arguments);

    /// <summary>addPropertyChangedEventListener(listener): listener({ node }) when a property of the node changes.</summary>
    private object AddPropertyChangedEventListener(CallbackRegistry registry, object[] arguments) =>
        AddListener(registry, registry.PropertyChanged, arguments, (node, call) => _Owner.GetRuntime().GetNodeEventSubscriber().AttachPropertyChanged(node, e =>
        {
            ObjectInstance eventObject = Engine.Object.Construct();
            eventObject["node"] = _Owner.GetNodeObject(node);
            call(eventObject);
        }));

    private object RemovePropertyChangedEventListener(CallbackRegistry registry, object[] arguments) => RemoveListener(registry.PropertyChanged, arguments);

    /// <summary>addChildrenChangedEventListener(listener): listener({ node }) when children are added or removed.</summary>
    private object AddChildrenChangedEventListener(CallbackRegistry registry, object[] arguments) =>
        AddListener(registry, registry.ChildrenChanged, arguments, (node, call) => _Owner.GetRuntime().GetNodeEventSubscriber().AttachChildrenChanged(node, e =>
        {
            ObjectInstance eventObject = Engine.Object.Construct();
            eventObject["node"] = _Owner.GetNodeObject(node);
            call(eventObject);
        }));

    private object RemoveChildrenChangedEventListener(CallbackRegistry registry, object[] arguments) => RemoveListener(registry.ChildrenChanged, arguments);

    /// <summary>addValueConverter(convert): convert(value, isGetter) returns the value the node stores or shows.</summary>
    private object AddValueConverter(CallbackRegistry registry, object[] arguments)
    {
        if (arguments.Length == 0 || arguments[0] is not FunctionInstance function)
        {
            throw new JavaScriptException(ErrorType.TypeError, "The converter must be a function.");
        }
        if (!registry.Converters.ContainsKey(function))
        {
            ICodabixNode node = registry.GetNode();
            ScriptValueConverter converter = null;
            EventSubscription subscription = EventSubscription.Create(_Owner.GetRuntime(), function,
                (f, values) => _Owner.ToNodeValue(f.Call(Engine.Global, values)), () =>
                {
                    node.UnregisterValueConverter(converter);
                    registry.Converters.Remove(function);
                }, true);
            converter = new ScriptValueConverter(_Owner, subscription);
            node.RegisterValueConverter(converter);
            registry.Converters.Add(function, subscription);
        }
        return Undefined.Value;
    }

    private object RemoveValueConverter(CallbackRegistry registry, object[] arguments) => RemoveListener(registry.Converters, arguments);

    /// <summary>
    /// addCommandHandler(handler): the node's command runs handler({ node, inputArguments, outputArguments }); the command
    /// ends when the handler (or the promise it returns) ends; outputArguments' members are written to the output arguments.
    /// </summary>
    private object AddCommandHandler(CallbackRegistry registry, object[] arguments)
    {
        if (arguments.Length == 0 || arguments[0] is not FunctionInstance function)
        {
            throw new JavaScriptException(ErrorType.TypeError, "The command handler must be a function.");
        }
        if (!registry.Commands.ContainsKey(function))
        {
            ICodabixNode node = registry.GetNode();
            ScriptCommand command = null;
            EventSubscription subscription = EventSubscription.Create(_Owner.GetRuntime(), function, null, () =>
            {
                node.UnregisterCommand(command);
                registry.Commands.Remove(function);
            }, true);
            command = new ScriptCommand(_Owner, function, subscription, function);
            node.RegisterCommand(command);
            registry.Commands.Add(function, subscription);
        }
        return Undefined.Value;
    }

    private object RemoveCommandHandler(CallbackRegistry registry, object[] arguments)
    {
        if (arguments.Length > 0 && arguments[0] is ObjectInstance handler && registry.Commands.TryGetValue(handler, out var subscription))
        {
            subscription.Release();
            return true;
        }
        return false;
    }

    /// <summary>
    /// addReader({ readValues(nodes), subscriptionCreated?, subscriptionModified?, subscriptionRemoved? }): the node's values
    /// are read by readValues, which returns (or resolves with) the values of the nodes in their order.
    /// </summary>
    private object AddReader(CallbackRegistry registry, object[] arguments)
    {
        if (arguments.Length == 0 || arguments[0] is not ObjectInstance readerObject || readerObject["readValues"] is not FunctionInstance readValues)
        {
            throw new JavaScriptException(ErrorType.TypeError, "The reader must be an object with a readValues function.");
        }
        if (!registry.Readers.ContainsKey(readerObject))
        {
            ICodabixNode node = registry.GetNode();
            ScriptNodeReader reader = null;
            EventSubscription subscription = EventSubscription.Create(_Owner.GetRuntime(), readValues, null, () =>
            {
                node.UnregisterReader(reader);
                registry.Readers.Remove(readerObject);
            }, true);
            reader = new ScriptNodeReader(_Owner, readerObject, subscription, null, readerObject["subscriptionCreated"] as FunctionInstance,
                readerObject["subscriptionModified"] as FunctionInstance, readerObject["subscriptionRemoved"] as FunctionInstance);
            node.RegisterReader(reader);
            registry.Readers.Add(readerObject, subscription);
        }
        return Undefined.Value;
    }

    private object RemoveReader(CallbackRegistry registry, object[] arguments)
    {
        if (arguments.Length > 0 && arguments[0] is ObjectInstance readerObject && registry.Readers.TryGetValue(readerObject, out var subscription))
        {
            subscription.Release();
            return true;
        }
        return false;
    }
}
