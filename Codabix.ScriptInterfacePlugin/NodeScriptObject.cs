/*
 * Builds the script-facing node object: a Jurassic object whose constructor defines accessor
 * properties and functions through the owner's runtime, each backed by a CallbackRegistry-typed
 * callback, and which holds a frozen empty object. CallbackRegistry pairs one node with its script
 * subscriptions. It keeps separate dictionaries for value, property and children change listeners
 * and for converters, keyed by the script function, and for readers and command handlers, keyed by
 * the script object. A flag records whether the registry has been released.
 */
using Codabix;
using Jurassic;
using Jurassic.Library;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class NodeScriptObject : ObjectInstance
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly NodeScriptObject2 _Owner;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ObjectInstance _FrozenObject;

    /// <summary>
    /// The base object is built on the owner's engine, so this object and the frozen object below
    /// belong to the same engine.
    /// </summary>
    public NodeScriptObject(NodeScriptObject2 owner) : base(owner.Engine)
    {
        _Owner = owner;
        // An empty object from the engine's Object constructor, frozen so that no property can be
        // added to it, changed or removed.
        _FrozenObject = (ObjectInstance)ObjectConstructor.Freeze(Engine.Object.Construct());
        ScriptRuntime runtime = owner.GetRuntime();

        // Every property gets a getter and a null setter; the last flag is false for GetStatus,
        // GetRealValue, GetRealValueType, GetValue, HasValueConverter, GetReaderCount and
        // GetContextMenu, and true for the rest.
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465018), GetIdentifier, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452104), GetName, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452127), GetDisplayName, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452141), GetDescription, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452155), GetParent, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452170), GetChildren, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452189), GetPath, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452204), GetNodeType, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452221), GetValueType, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452233), GetUnit, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452261), GetFormat, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452264), GetLocation, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452378), GetHistoryOptions, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452353), GetMinValue, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452404), GetMaxValue, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452428), GetScalingFactor, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452455), GetScalingOffset, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452330), GetProperties, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465035), GetIsReadOnly, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452467), GetIsDetached, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452337), GetStatus, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452285), GetRealValue, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452288), GetRealValueType, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465055), GetLinkedNode, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120455675), GetValue, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465070), HasValueConverter, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465075), GetReaderCount, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465108), GetContextMenu, null, false);

        // The number after the callback is the declared length: zero for ReadValueAsync and
        // NodeToString, one for every other function here.
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120454650), GetChild, 1, false);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465127), ReadValueAsync, 0, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120454423), NodeToString, 0, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465141), AddValueChangedEventListener, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465168), RemoveValueChangedEventListener, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465210), AddPropertyChangedEventListener, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465252), RemovePropertyChangedEventListener, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465293), AddChildrenChangedEventListener, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465335), RemoveChildrenChangedEventListener, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465372), AddValueConverter, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465393), RemoveValueConverter, 1, true);
        // The final flag is false for GetChild, AddCommandHandler and AddReader, and true for
        // every other function defined here.
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120464400), AddCommandHandler, 1, false);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120464429), RemoveCommandHandler, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120464452), AddReader, 1, false);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120464478), RemoveReader, 1, true);
    }

    public sealed partial class CallbackRegistry
    {
        /// <summary>
        /// The node this registry belongs to, set once in the constructor.
        /// </summary>
        private readonly ICodabixNode _Node;
        /// <summary>
        /// Not assigned in the constructor, so it starts at its default value.
        /// </summary>
        private BoxedValue<NodeIdentifierObject.NodeIdentifierWrapper> _Identifier;
        /// <summary>
        /// Each script function maps to one subscription per event kind, so a dictionary holds at
        /// most one entry for a given function key.
        /// </summary>
        private readonly IDictionary<FunctionInstance, EventSubscription> _ValueChangedSubscriptions;
        private readonly IDictionary<FunctionInstance, EventSubscription> _PropertyChangedSubscriptions;
        private readonly IDictionary<FunctionInstance, EventSubscription> _ChildrenChangedSubscriptions;
        private readonly IDictionary<FunctionInstance, EventSubscription> _ConverterSubscriptions;
        /// <summary>
        /// Readers and command handlers are keyed by the script object that was passed in, not by a
        /// function.
        /// </summary>
        private readonly IDictionary<ObjectInstance, EventSubscription> _ReaderSubscriptions;
        private readonly IDictionary<ObjectInstance, EventSubscription> _CommandSubscriptions;
        private bool _IsReleased;

        /// <summary>
        /// Each registry starts with all six dictionaries empty and _IsReleased false.
        /// </summary>
        public CallbackRegistry(ICodabixNode node)
        {
            _Node = node;
            _ValueChangedSubscriptions = new Dictionary<FunctionInstance, EventSubscription>();
            _PropertyChangedSubscriptions = new Dictionary<FunctionInstance, EventSubscription>();
            _ChildrenChangedSubscriptions = new Dictionary<FunctionInstance, EventSubscription>();
            _ConverterSubscriptions = new Dictionary<FunctionInstance, EventSubscription>();
            _ReaderSubscriptions = new Dictionary<ObjectInstance, EventSubscription>();
            _CommandSubscriptions = new Dictionary<ObjectInstance, EventSubscription>();
        }
    }
}
