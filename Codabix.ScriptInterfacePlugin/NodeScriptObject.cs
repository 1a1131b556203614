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

    public NodeScriptObject(NodeScriptObject2 owner) : base(owner.Engine)
    {
        _Owner = owner;
        _FrozenObject = (ObjectInstance)ObjectConstructor.Freeze(Engine.Object.Construct());
        ScriptRuntime runtime = owner.GetRuntime();

        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465018), GetProperty01, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452104), GetProperty02, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452127), GetProperty03, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452141), GetProperty04, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452155), GetProperty05, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452170), GetProperty06, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452189), GetProperty07, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452204), GetProperty08, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452221), GetProperty09, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452233), GetProperty10, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452261), GetProperty11, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452264), GetProperty12, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452378), GetProperty14, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452353), GetProperty13, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452404), GetProperty15, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452428), GetProperty16, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452455), GetProperty17, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452330), GetProperty18, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465035), GetProperty19, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452467), GetProperty20, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452337), GetProperty21, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452285), GetProperty22, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120452288), GetProperty23, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465055), GetProperty24, null, true);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120455675), GetProperty25, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465070), GetProperty26, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465075), GetProperty27, null, false);
        runtime.DefineProperty<CallbackRegistry>(this, StringLookup.Get(2120465108), GetProperty28, null, false);

        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120454650), CallFunction01, 1, false);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465127), CallFunction02, 0, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120454423), CallFunction03, 0, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465141), CallFunction04, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465168), CallFunction05, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465210), CallFunction06, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465252), CallFunction07, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465293), CallFunction08, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465335), CallFunction09, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465372), CallFunction10, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120465393), CallFunction11, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120464400), CallFunction12, 1, false);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120464429), CallFunction13, 1, true);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120464452), CallFunction14, 1, false);
        runtime.DefineFunction<CallbackRegistry>(this, StringLookup.Get(2120464478), CallFunction15, 1, true);
    }

    public sealed partial class CallbackRegistry
    {
        private readonly ICodabixNode _Node;
        private BoxedValue<NodeIdentifierObject.NodeIdentifierWrapper> _Identifier;
        private readonly IDictionary<FunctionInstance, EventSubscription> _ValueChangedSubscriptions;
        private readonly IDictionary<FunctionInstance, EventSubscription> _PropertyChangedSubscriptions;
        private readonly IDictionary<FunctionInstance, EventSubscription> _ChildrenChangedSubscriptions;
        private readonly IDictionary<FunctionInstance, EventSubscription> _QuerySubscriptions;
        private readonly IDictionary<ObjectInstance, EventSubscription> _ReaderSubscriptions;
        private readonly IDictionary<ObjectInstance, EventSubscription> _CommandSubscriptions;
        private bool _IsReleased;

        public CallbackRegistry(ICodabixNode node)
        {
            _Node = node;
            _ValueChangedSubscriptions = new Dictionary<FunctionInstance, EventSubscription>();
            _PropertyChangedSubscriptions = new Dictionary<FunctionInstance, EventSubscription>();
            _ChildrenChangedSubscriptions = new Dictionary<FunctionInstance, EventSubscription>();
            _QuerySubscriptions = new Dictionary<FunctionInstance, EventSubscription>();
            _ReaderSubscriptions = new Dictionary<ObjectInstance, EventSubscription>();
            _CommandSubscriptions = new Dictionary<ObjectInstance, EventSubscription>();
        }
    }
}
